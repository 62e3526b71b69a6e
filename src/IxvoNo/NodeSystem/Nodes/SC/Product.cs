/*
 * Represents one placed product. Construction clones a prefab into the scene, sets its position
 * and Y rotation, and applies saved option values. GetProductData turns the live transform and
 * options back into ProductData. The data constructor and Copy both go through ProductData, so a
 * copy is rebuilt from the current scene state with a fresh ID. The remaining methods forward
 * camera-shot and artboard calls to the scene object, or add this product to a per-base-product
 * tally.
 */
using IxvoNo.DTS.Products;
using IxvoNo.SceneControllers;
using IxvoNo.Train;
using IxvoNo.Data;
using IxvoNo.Root;
using IxvoNo.Configuration;
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityExtensions.Extensions;
using Object = UnityEngine.Object;
using IxvoNo.DTS.Enums;

namespace IxvoNo.NodeSystem.Nodes.SC
{
	public class Product
	{
		public readonly Guid ID;
		public int groupId;
		public readonly ProductController BasePrefab;
		public readonly ProductController SceneInstance;

		public readonly Guid baseProductId;

		/// <summary>
		/// Each call instantiates a new scene object and assigns a random ID. When OptionValues is
		/// null, the prefab's option defaults stay as they are.
		/// </summary>
		public Product(Guid baseProductId, ProductController productPrefab, Vector3 position, float rotation, Dictionary<string, string> OptionValues)
		{
			ID = Guid.NewGuid();
			this.baseProductId = baseProductId;

			BasePrefab = productPrefab;
			SceneInstance = Object.Instantiate(productPrefab);
			SceneInstance.transform.position = position;
			SceneInstance.transform.rotation = QuaternionExtensions.FromYRotation(rotation);
			if (OptionValues != null)
			{
				// Working copy, so matched options can be removed without touching AllOptions.
				// Entries whose key matches no option are ignored. Options left in the list
				// afterwards were not mentioned by the saved data and are reset to null.
				List<ProductControllerOptionBase> currentOptions = new List<ProductControllerOptionBase>(SceneInstance.AllOptions);
				foreach (var item in OptionValues)
				{
					ProductControllerOptionBase optionBase = currentOptions.Find(x => x.ID == item.Key);
					if (optionBase != null)
					{
						optionBase.Value = item.Value;
						currentOptions.Remove(optionBase);
					}
				}
				currentOptions.ForEach(x => x.Value = null);
			}
		}

		/// <summary>
		/// Chains to the main constructor, then replaces the random ID with the saved one, so a
		/// loaded product keeps its identity.
		/// </summary>
		public Product(ProductData data, ProductController productPrefab)
			: this(data.BaseProductId, productPrefab, data.Position, data.Rotation, data.ProductOptionValues)
		{
			ID = data.Id;
		}

		/// <summary>
		/// Snapshots the current transform and options and gives the snapshot a new ID. It then
		/// instantiates a second scene object from the same prefab at the same spot.
		/// </summary>
		public Product Copy()
		{
			ProductData data = GetProductData();
			data.Id = Guid.NewGuid();
			return new Product(data, BasePrefab);
		}

		public ProductData GetProductData()
		{
			return new ProductData()
			{
				Id = ID,
				BaseProductId = baseProductId,
				Position = SceneInstance.transform.position,
				Rotation = SceneInstance.transform.rotation.ToYRotation(),
				GroupId = groupId,
				ProductOptionValues = SceneInstance.GetProductOptionValues()
			};
		}

		/// <summary>
		/// Uses Unity object truthiness, so a destroyed scene instance counts as missing and the
		/// callback runs at once.
		/// </summary>
		public void CallMeWhenInitialized(Action onInitialized)
		{
			if (SceneInstance)
				SceneInstance.CallMeWhenInitialized(onInitialized);
			else
				onInitialized();
		}

		public void CameraShotStarted(CameraShotType projectionType)
		{
			if (SceneInstance != null)
			{
				CameraViewDependentLayerSwitcher switcher = SceneInstance.gameObject.GetComponent<CameraViewDependentLayerSwitcher>();
				if (switcher != null)
				{
					switcher.CameraShotStarted(projectionType);
				}
			}
		}

		public void CameraShotCompleted()
		{
			if (SceneInstance != null)
			{
				CameraViewDependentLayerSwitcher switcher = SceneInstance.gameObject.GetComponent<CameraViewDependentLayerSwitcher>();
				if (switcher != null)
				{
					switcher.CameraShotCompleted();
				}
			}
		}

        internal void AddArtboardElements(List<ArtboardElement> artboardElements)
        {
			SceneInstance.AddArtboardElements(artboardElements);
		}

        /// <summary>
        /// Increments the entry for this product's base ID, or inserts 1 if it is absent. For
        /// example, three products sharing a base ID leave 3 there. The ushort counter wraps to 0
        /// past 65535.
        /// </summary>
        public void GetProductsCountAdditive(ref Dictionary<Guid, ushort> productsCount)
		{
			if(productsCount.ContainsKey(baseProductId))
			{
				productsCount[baseProductId]++;
			}
			else
			{
				productsCount.Add(baseProductId, 1);
			}
		}
	}
}
