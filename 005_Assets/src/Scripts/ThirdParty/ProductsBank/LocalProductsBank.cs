using System;
using System.Collections.Generic;
using IxvoNo.Common.Promises;
using IxvoNo.Data.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.RootInterfaces;
using IxvoNo.SceneControllers;
using UnityEngine;

namespace IxvoNo.ProductsBank
{
	/// <summary>
	/// the products bank without asset bundles: the catalogue comes from the server (Data.Products, Data.Categories), and each product's
	/// template is a blank placeholder built here: a 1 m box collider, a ProductController, a sizer, two snapping points at its
	/// sides and the two stacking switches (may hold others: off; stands on others: on)
	/// </summary>
	public class LocalProductsBank : ProductsBankBase, IProductsBank
	{
		public const string SizerOptionId = "size";
		public const string SnappingOptionId = "snapping";
		public const string HostsOthersOptionId = "hostsOthers";
		public const string StandsOnOthersOptionId = "standsOnOthers";
		private const int ThumbnailSize = 64;

		public event Action OnDownloadProgressChanged = () => { };
		public float? CurrentDownloadProgress => null;

		private GameObject templatesHolder;

		private void Start()
		{
			UpdateProducts();
		}

		public override bool AvailableInCache(HashSet<Guid> productIds)
		{
			return true;
		}

		public IPromise<List<string>> GetAllAvailableBundleIds()
		{
			var result = new Deferred<List<string>>();
			Root.Root.Data.Products.GetAll()
				.Done(list => result.Resolve(list.products == null ? new List<string>() : list.products.ConvertAll(p => NormalizeProductId(p.id.ToString()))))
				.Fail(ex => result.Reject(ex));
			return result;
		}

		protected override IPromise<BundlePackMode> UpdateProductsInternal(List<Guid> requiredProducts)
		{
			return Deferred<BundlePackMode>.Resolved(BundlePackMode.Online);
		}

		protected override IPromise<bool> CheckProductsAvailability(List<Guid> productIds, bool sendErrorAboutMissingProduct)
		{
			return Deferred<bool>.Resolved(true);
		}

		protected override IPromise<ProductController> LoadProductFromBundle(Guid productId)
		{
			var result = new Deferred<ProductController>();
			Root.Root.Data.Products.GetById(productId)
				.Done(info => result.Resolve(BuildTemplate(productId, string.IsNullOrEmpty(info.name) ? productId.ToString() : info.name)))
				.Fail(ex => result.Reject(ex));
			return result;
		}

		protected override IPromise<Texture2D> LoadProductThumbnail(Guid productId)
		{
			return Deferred<Texture2D>.Resolved(new Texture2D(ThumbnailSize, ThumbnailSize, TextureFormat.RGB24, false));
		}

		private ProductController BuildTemplate(Guid productId, string productName)
		{
			if (!templatesHolder)
			{
				templatesHolder = new GameObject("ProductTemplates");
				templatesHolder.SetActive(false);
				templatesHolder.transform.SetParent(transform, false);
			}

			var template = new GameObject(productName);
			template.transform.SetParent(templatesHolder.transform, false);
			var collider = template.AddComponent<BoxCollider>();
			collider.size = Vector3.one;
			collider.center = new Vector3(0, 0.5f, 0);

			var controller = template.AddComponent<ProductController>();
			controller.ID = NormalizeProductId(productId);

			var sizer = template.AddComponent<ProductControllerOptionSizer>();
			sizer.ID = SizerOptionId;
			sizer.NameKey = new LocalizationKeyKeeper("Size");
			sizer.InitialSize = Vector3.one;
			sizer.ScaleByX = sizer.ScaleByY = sizer.ScaleByZ = true;

			var snapping = template.AddComponent<ProductControllerOptionSnappingSwitcher>();
			snapping.ID = SnappingOptionId;
			snapping.NameKey = new LocalizationKeyKeeper("Snapping");
			snapping.DefaultValue = true;
			snapping.SnappingPoints = new List<Transform> { SnapPoint(template, "SnapLeft", -0.5f), SnapPoint(template, "SnapRight", 0.5f) };

			template.AddComponent<ProductControllerOptionThingsJumpOnMeSwitcher>().ID = HostsOthersOptionId;
			template.AddComponent<ProductControllerOptionIJumpOnThingsSwitcher>().ID = StandsOnOthersOptionId;

			return controller;
		}

		private static Transform SnapPoint(GameObject template, string pointName, float x)
		{
			var point = new GameObject(pointName).transform;
			point.SetParent(template.transform, false);
			point.localPosition = new Vector3(x, 0, 0);
			return point;
		}
	}
}
