/*
 * Keeps a loading cache of product prefabs and thumbnails and serialises product bundle updates so
 * that only one runs at a time. Requests that arrive during an update are merged into one pending
 * batch, which runs after the current update succeeds. Subclasses supply the actual bundle
 * loading, availability checks and update work through the abstract methods. PrepareProducts waits
 * until the first update has finished and nothing is busy, and only then checks availability or
 * starts an update.
 */
using System;
using System.Collections.Generic;
using IxvoNo.API.Enums;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.Common.Timers;
using IxvoNo.Data.Enums;
using IxvoNo.DTS;
using IxvoNo.DTS.Localization;
using IxvoNo.Root;
using IxvoNo.SceneControllers;
using UnityEngine;

namespace IxvoNo.ProductsBank
{
	public abstract class ProductsBankBase : MonoBehaviour
	{
		/// <summary>
		/// Starts with an empty handler, so raising the event with no subscribers does not throw.
		/// </summary>
		public event Action<bool> OnBusyStateChanged = x => {};

		public bool IsBusyNow { get { return isBusyNow; } }

		/// <summary>
		/// Keyed by Guid.ToString(). It holds promises rather than prefabs, so callers that ask
		/// while a load is in progress share the same pending promise.
		/// </summary>
		private Dictionary<string, Deferred<ProductController>> cachedPrefabs =
			new Dictionary<string, Deferred<ProductController>>();

		private Dictionary<string, Texture2D> cachedThumbnails =
			new Dictionary<string, Texture2D>();

		private bool firstDownloadCompleted = false;
		private bool isBusyNow = false;



		// optimization
		private class PendingUpdateRequest
		{
			public List<Guid>			RequiredProducts { get; private set; }
			public Deferred				ResultPromise { get; private set; }

			public PendingUpdateRequest()
			{
				RequiredProducts = new List<Guid>();
				ResultPromise = new Deferred();
			}
		}



		private PendingUpdateRequest pendingUpdateRequest = null;



		public IPromise<ProductController> GetProductPrefab(Guid productId)
		{
			var productIDstring = productId.ToString();

			// The deferred is cached before the load starts, and it stays cached after a
			// rejection. Later calls get the same result until ClearCachedProducts empties the
			// cache.
			if (!cachedPrefabs.ContainsKey(productIDstring))
			{
				cachedPrefabs.Add(productIDstring, new Deferred<ProductController>());

				LoadProductFromBundle(productId)
					.Done(prefab =>
					{
						cachedPrefabs[productIDstring].Resolve(prefab);
					})
					.Fail(() =>
					{
						cachedPrefabs[productIDstring].Reject();
					});
			}

			return cachedPrefabs[productIDstring];
		}



		public IPromise<Texture2D> GetProductThumbnail(Guid productId)
		{
			var deferred = new Deferred<Texture2D>();
			
			var productIDstring = productId.ToString();

			// Only successful loads are stored. Two calls made before the first load finishes each
			// start their own load.
			if (cachedThumbnails.ContainsKey(productIDstring))
			{
				deferred.Resolve(cachedThumbnails[productIDstring]);
			}
			else
			{
				LoadProductThumbnail(productId)
					.Done(thumbnail =>
					{
						cachedThumbnails[productIDstring] = thumbnail;
						deferred.Resolve(thumbnail);
					})
					.Fail(() =>
					{
						deferred.Reject();
					});
			}

			return deferred;
		}



		public IPromise PrepareProducts(List<Guid> productIds)
		{
			var result = new Deferred();

			LogMessage("preparing {0} products before we load document", productIds.Count);

			// Waits until at least one update has completed and none is running, so the
			// availability check sees finished bundles.
			Timers.WaitForTrue(() => { return firstDownloadCompleted && !isBusyNow; })
				.Done(() =>
				{ 
					CheckProductsAvailability(productIds, false)
						.Done(productsAvailable =>
						{
							if (productsAvailable)
							{
								LogMessage("all products already downloaded - skipping");
								result.Resolve();
							}
							else
							{
								UpdateProducts(productIds)
									.Done(() =>
									 {
										 LogMessage("all products sucessfully prepared");
										 result.Resolve();
									 })
									.Fail((ex) =>
									 {
										 LogMessage("products download request failed");
										 result.Reject(ex);
									 });
							}
						})
						.Fail((ex) =>
						{
							LogMessage("failed to check for products availability");
							result.Reject(ex);
						});
				})
				.Fail((ex) =>
				{
					result.Reject(ex);
				});

			return result;
		}



		public IPromise<bool> CheckOfflineAvailability(List<Guid> productIds)
		{
			return CheckProductsAvailability(productIds, false);
		}



		public abstract bool AvailableInCache(HashSet<Guid> productIds);



		protected void ClearCachedProducts()
		{
			cachedPrefabs.Clear();

			Resources.UnloadUnusedAssets();
		}







		protected abstract IPromise<BundlePackMode> UpdateProductsInternal(List<Guid> requiredProducts);
		protected abstract IPromise<ProductController> LoadProductFromBundle(Guid productId);
		protected abstract IPromise<Texture2D> LoadProductThumbnail(Guid productId);
		protected abstract IPromise<bool> CheckProductsAvailability(List<Guid> productIds, bool sendErrorAboutMissingProduct);



		protected void UpdateProducts()
		{
			// With preloading turned off, an update still runs, but with an empty list.
			if (!Core_old.GetConfiguration().PreloadProductBundles)
			{
				UpdateProducts(new List<Guid>());
				return;
			}

			GetRequiredProductIds()
				.Done(products =>
				{
					UpdateProducts(products);
				})
				.Fail(() =>
				{
					Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey._101, "GetRequiredProductIds() method failed");
					// Retries the whole lookup every 5 seconds until it succeeds.
					Timers.Wait(5.0f).Done(UpdateProducts);
				});
		}



		protected string NormalizeProductId(Guid productId) { return NormalizeProductId(productId.ToString()); }
		/// <summary>
		/// Lowercasing makes string ids from other sources compare equal to Guid.ToString() output,
		/// which is already lowercase.
		/// </summary>
		protected string NormalizeProductId(string productId) { return productId.ToLower(); }

		protected bool Equals(string productId1, string productId2) { return String.Equals(NormalizeProductId(productId1), NormalizeProductId(productId2)); }
		protected bool Equals(Guid productId1, string productId2) { return String.Equals(NormalizeProductId(productId1), NormalizeProductId(productId2)); }
		protected bool Equals(string productId1, Guid productId2) { return String.Equals(NormalizeProductId(productId1), NormalizeProductId(productId2)); }
		protected bool Equals(Guid productId1, Guid productId2) { return productId1.Equals(productId2); }

		protected string BundleFileNameForProductId(Guid productId) { return NormalizeProductId(productId); }



		protected void LogMessage(string message, params object[] args)
		{
			LogHelper.Collector.LogInfo(this, String.Format(message, args));
		}



		/// <summary>
		/// Set when the app is paused. It lets one failed update retry itself automatically instead
		/// of showing an error.
		/// </summary>
		bool allowAutoRestart = false;
		void OnApplicationPause(bool pauseStatus)
		{
			if (pauseStatus)
				allowAutoRestart = true;
		}



		private IPromise UpdateProducts(List<Guid> requiredProducts)
		{
			if (isBusyNow)
			{
				// Example: while A is updating, calls with [B] and then [C] produce pending [B,
				// C], and both callers get one shared promise. Ids are appended without removing
				// duplicates.
				if (pendingUpdateRequest == null)
					pendingUpdateRequest = new PendingUpdateRequest();
				
				pendingUpdateRequest.RequiredProducts.AddRange(requiredProducts);

				return pendingUpdateRequest.ResultPromise;
			}
			else
			{
				// Marked busy before the work starts. It is only cleared once no pending batch
				// remains, or when an update fails without auto-restart.
				isBusyNow = true;
				OnBusyStateChanged(isBusyNow);

				return UpdateProductsIgnoreBusy(requiredProducts);
			}
		}

		private IPromise UpdateProductsIgnoreBusy(List<Guid> requiredProducts)
		{
			return UpdateProductsInternal(requiredProducts)
			.Done(result =>
				{
					// The pending batch runs next while the busy flag stays set. Its own success
					// handler clears the flag if nothing more is queued. The request is detached
					// first, so calls that arrive during this run start a new batch.
					if (pendingUpdateRequest != null)
					{
						var currentPendingUpdateRequest = pendingUpdateRequest;
						pendingUpdateRequest = null;

						UpdateProductsIgnoreBusy(currentPendingUpdateRequest.RequiredProducts)
							.Done(() =>
							 {
								 currentPendingUpdateRequest.ResultPromise.Resolve();
							 })
							.Fail((ex) =>
							 {
								 currentPendingUpdateRequest.ResultPromise.Reject(ex);
							 });
					}
					else
					{
						// The popup and the state reset happen only at the end of a chain of
						// batches, never after each intermediate batch.
						if (result == BundlePackMode.Offline)
						{
							Core_old.GetUIRoot().ShowMessagePopup(LocalizationKey._86);
						}

						firstDownloadCompleted = true;
						isBusyNow = false;
						OnBusyStateChanged(isBusyNow);
					}
				})
				.Fail(ex => {
					// Consumes the flag, so only one automatic retry happens per pause. The retry
					// reuses the same id list and leaves the busy flag set.
					if (allowAutoRestart)
					{
						allowAutoRestart = false;
						Timers.Wait(5.0f).Done(() =>
						{
							UpdateProductsIgnoreBusy(requiredProducts);
						});
					}
					else
					{
						Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey._101, "update product bundles process failed: " + ex.Message);
						LogHelper.Collector.LogException(ex);
						Core_old.GetUIRoot().ShowErrorPopup(ServerError._5);
						// Busy is cleared before the retry button is offered, so the retry takes
						// the normal UpdateProducts path and can start again.
						isBusyNow = false;
						OnBusyStateChanged(isBusyNow);
						Core_old.GetUIRoot().ShowRetryButton().Done(() => UpdateProducts(requiredProducts));
					}
				});
			}



		private IPromise<List<Guid>> GetRequiredProductIds()
		{
			var deferred = new Deferred<List<Guid>>();

			TeamInfo team;
			UserInfo user;

			// A signed-in user with a current team uses that team's active categories. Otherwise
			// the global category list is used.
			if (Root.Root.Profile.TryGetCurrents(out user, out team))
			{
				Root.Root.Data.Categories.GetActive(team.id)
					.Done(categories => {
						deferred.Resolve(ExtractProductsFromCategories(categories));
					})
					.Fail(() => { deferred.Reject(); });
			}
			else
			{
				Root.Root.Data.Categories.GetGlobal()
					.Done(categories => {
						deferred.Resolve(ExtractProductsFromCategories(categories));
					})
					.Fail(() => { deferred.Reject(); });
			}

			return deferred;
		}

		private List<Guid> ExtractProductsFromCategories(CategoriesList categories)
		{
			var resultProducts = new List<Guid>();

			foreach (var categoryInfo in categories.categories)
			{
				foreach (GuidSerializable productId in categoryInfo.products)
				{
					// Keeps the first occurrence of each id in category order. For example,
					// categories [a, b] and [b, c] yield [a, b, c].
					if (!resultProducts.Contains(productId))
						resultProducts.Add(productId);
				}
			}

			return resultProducts;
		}
	}
}
