/*
 * Treats a set of placed products as one unit for moving, rotating, scaling and stacking. It
 * caches three values: a shared center (the mean of product positions), combined collider bounds,
 * and each product's Y rotation offset from the group rotation. Recalculate refreshes all three
 * after every change that moves products. Drag state lives in DragData between DragStarted and
 * DragFinished, and both calls also notify any TrainController on the products. For stacking,
 * PrepareRaycastGrid samples the group's own underside, and CheckUnoccupiedSpaceBeneathMe uses
 * those samples to measure the gap to surfaces below.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using IxvoNo.SceneControllers;
using IxvoNo.Configuration;
using IxvoNo.DTS.Products;
using IxvoNo.Root;
using IxvoNo.Data;
using UnityExtensions.Extensions;
using IxvoNo.Train;

namespace IxvoNo.NodeSystem.Nodes.SC
{
	public class ProductsGroup
	{
		public List<Product> products { get; private set; }
		public float rotationAroundY { get; private set; }
		public Vector3 center { get; private set; }
		public Bounds bounds { get; private set; }

		/// <summary>
		/// Keyed by index in products. It is rebuilt on every Recalculate, so the indices stay in
		/// step with the list.
		/// </summary>
		Dictionary<int, float> rotationOffsets;
		DragData dragData;
		/// <summary>
		/// Underside points in the first product's local space. The list is null until
		/// PrepareRaycastGrid runs, and CheckUnoccupiedSpaceBeneathMe needs it.
		/// </summary>
		List<Vector3> raycastGrid;

		/// <summary>
		/// The group rotation starts from the first product's Y rotation, so that product's offset
		/// is 0 and the others keep their relative angles. An empty list gives rotation 0, a zero
		/// center and default bounds.
		/// </summary>
		public ProductsGroup(List<Product> products)
		{
			this.products = new List<Product>(products);
			rotationAroundY = 0f;
			if (this.products.Count > 0)
			{
				rotationAroundY = products[0].SceneInstance.transform.rotation.ToYRotation();
			}

			Recalculate();
		}

		/// <summary>
		/// Copies each product, which creates new scene objects and IDs. The new group reads its
		/// rotation from the first copy.
		/// </summary>
		public ProductsGroup Copy()
		{
			return new ProductsGroup(products.ConvertAll((product) => { return product.Copy(); }));
		}

		/// <summary>
		/// Offsets for the added products are measured against the existing group rotation.
		/// </summary>
		public void AddProducts(List<Product> newProducts)
		{
			products.AddRange(newProducts);
			Recalculate();
		}

		public void DragStarted()
		{
			dragData.draggingNow = true;
			dragData.startPoint = center;
			dragData.currentPoint = center;

			SendDragStartedToTrain();
		}

		/// <summary>
		/// If the group's horizontal travel during the drag is below the stacking threshold, its
		/// vertical change is asked back. For example, a tiny nudge that raised the group by 0.5
		/// requests a -0.5 move. That move runs while draggingNow is still true, so it goes through
		/// the drag path in Translate.
		/// </summary>
		public void DragFinished()
		{
			if (dragData.draggingNow)
			{
				Vector3 delta = center - dragData.startPoint;
				float up = delta.y;
				delta.y = 0f;
				if (delta.sqrMagnitude < Defaults.MinFlatOffsetStackingLogicStartsFrom * Defaults.MinFlatOffsetStackingLogicStartsFrom)
				{
					TranslateVertical(-up);
				}
			}
			// The flag is cleared and trains are notified even when no drag was active.
			dragData.draggingNow = false;

			SendDragFinishedToTrain();

		}

		private void SendDragStartedToTrain()
		{
			foreach (var product in products)
			{
				if (product.SceneInstance)
				{
					TrainController train = product.SceneInstance.GetComponent<TrainController>();
					if (train)
					{
						train.DragStarted();
					}
				}
			}
		}
		private void SendDragFinishedToTrain()
		{
			foreach (var product in products)
			{
				if (product.SceneInstance)
				{
					TrainController train = product.SceneInstance.GetComponent<TrainController>();
					if (train)
					{
						train.DragFinished();
					}
				}
			}
		}

		public void SetPosition(Vector3 position)
		{
			Translate(position - center);
		}

		public void TranslateVertical(float offset)
		{
			Translate(new Vector3(0, offset, 0));
		}

		/// <summary>
		/// During a drag, offsets accumulate in currentPoint, and the products move to that target
		/// measured from the current center rather than by the raw offset. Outside a drag, the
		/// offset is applied directly. Recalculate then refreshes center, bounds and rotation
		/// offsets.
		/// </summary>
		public void Translate(Vector3 offset)
		{
			if (dragData.draggingNow)
			{
				dragData.currentPoint += offset;
				// In GetFixedRoom mode the drag is locked to the dominant horizontal axis, and Y
				// is kept. For example, a total drag of (3, 0, 1) becomes (3, 0, 0). On a tie, X
				// is zeroed.
				if (Root.Root.InputManager.GetMode(InputConfig.Mode.GetFixedRoom).Value)
				{
					var offsetFromStart = dragData.currentPoint - dragData.startPoint;
					var xOffset = Mathf.Abs(offsetFromStart.x);
					var zOffset = Mathf.Abs(offsetFromStart.z);
					if (xOffset > zOffset)
						offsetFromStart.z = 0;
					else
						offsetFromStart.x = 0;
					// The target is the start point plus the locked displacement, expressed as a
					// move from the current center.
					offset = dragData.startPoint + offsetFromStart - center;

				}
				else
				{
					offset = dragData.currentPoint - center;
				}
			}

			for (int i = 0; i < products.Count; i++)
			{
				products[i].SceneInstance.transform.position += offset;
			}

			Recalculate();
		}

		public void SetRotation(float angle)
		{
			rotationAroundY = angle;
			ApplyRotation(rotationSnapping: false);
		}

		/// <summary>
		/// Snapping is requested only for a single-product group; SetRotation never snaps.
		/// </summary>
		public void Rotate(float angle)
		{
			rotationAroundY += angle;
			ApplyRotation(rotationSnapping: products.Count == 1);
		}

		/// <summary>
		/// Turns each product to the group rotation plus its stored offset, about the shared
		/// center, which keeps the layout. rotationOffsets must match the current products list.
		/// </summary>
		private void ApplyRotation(bool rotationSnapping)
		{
			for (int i = 0; i < products.Count; i++)
			{
				if (products[i] != null && products[i].SceneInstance != null)
					products[i].SceneInstance.ApplyRotation(rotationAroundY + rotationOffsets[i], center, rotationSnapping);
			}
		}

		/// <summary>
		/// Sends the absolute delta to every sizer and partial-sizer option of every product; other
		/// option types are skipped. Bounds and center are then refreshed.
		/// </summary>
		public void Scale(Vector3 absoluteScaleDelta, Vector3? jointPoint)
		{
			for (int i = 0; i < products.Count; i++)
			{
				List<ProductControllerOptionBase> options = products[i].SceneInstance.AllOptions;
				for (int j = 0; j < options.Count; j++)
				{
					if (options[j] is ProductControllerOptionSizer)
					{
						(options[j] as ProductControllerOptionSizer).ApplyDeltaScale(absoluteScaleDelta, jointPoint);
					}

					if (options[j] is ProductControllerOptionPartialSizer)
					{
						(options[j] as ProductControllerOptionPartialSizer).ApplyDeltaScale(absoluteScaleDelta, jointPoint);
					}
				}
			}
			Recalculate();
		}

		#region EDITOR

		public void CreateSelectionBox()
		{
			for (int i = 0; i < products.Count; i++)
			{
				products[i].SceneInstance.CreateSelectionBox();
			}
		}

		public void HideSelectionBox()
		{
			for (int i = 0; i < products.Count; i++)
			{
				products[i].SceneInstance.HideSelectionBox();
			}
		}

		/// <summary>
		/// Only the first product hosts the ring, placed at the group center. The matching destroy
		/// method still calls every product.
		/// </summary>
		public void CreateRotationRing(RotationRing rotationRingPrefab)
		{
			if (products.Count > 0)
				products[0].SceneInstance.CreateRotationRing(rotationRingPrefab, center);
		}

		public void DestroyRotationRing()
		{
			for (int i = 0; i < products.Count; i++)
			{
				products[i].SceneInstance.DestroyRotationRing();
			}
		}

		public void CreateScaleHandlers(ScaleHandler scaleHandlerPrefab)
		{
			if (products.Count > 0)
				products[0].SceneInstance.CreateScaleHandlers(scaleHandlerPrefab);
		}

		public void DestroyScaleHandler()
		{
			for (int i = 0; i < products.Count; i++)
			{
				products[i].SceneInstance.DestroyScaleHandlers();
			}
		}

		#endregion

		public List<ProductData> GetProductsData()
		{
			return products.ConvertAll<ProductData>((x) => { return x.GetProductData(); });
		}

		/// <summary>
		/// Returns the smallest gap between the sampled underside and any stackable product below
		/// it. The result is capped by the lowest product Y. For example, a sample at y 2.0 over a
		/// surface at y 0.8 gives 1.2, and with products at y 1.5 the result stays 1.2.
		/// </summary>
		public float CheckUnoccupiedSpaceBeneathMe()
		{
			float result = float.MaxValue;

			for (int i = 0; i < raycastGrid.Count; i++)
			{
				Vector3 gridPoint = products[0].SceneInstance.transform.TransformPoint(raycastGrid[i]);
				Ray ray = new Ray(new Vector3(gridPoint.x, Defaults.StackingMaxHeight, gridPoint.z), Vector3.down);
				// Spheres are cast downward from StackingMaxHeight through that full height. Hits
				// on rotation rings, scale handlers, the group's own products, or products with
				// AreThingsJumpOnMe false are ignored.
				RaycastHit[] hits = Physics.SphereCastAll(ray, Defaults.StackDetectGridCellSize * 0.5f, Defaults.StackingMaxHeight);
				for (int j = 0; j < hits.Length; j++)
				{
					RotationRing rotationRing = hits[j].transform.GetComponentInParent<RotationRing>();
					ScaleHandler scaleHandler = hits[j].transform.GetComponentInParent<ScaleHandler>();
					if (!rotationRing && !scaleHandler)
					{
						ProductController hittedController = hits[j].transform.GetComponentInParent<ProductController>();
						if (hittedController && !products.Exists(p => p.SceneInstance == hittedController) && hittedController.AreThingsJumpOnMe)
						{
							// A negative gap means the surface lies above the sample point.
							result = Mathf.Min(result, gridPoint.y - hits[j].point.y);
						}
					}
				}
			}

			for (int i = 0; i < products.Count; i++)
			{
				result = Mathf.Min(result, products[i].SceneInstance.transform.position.y);
			}

			return result;
		}

		/// <summary>
		/// Steps across the group bounds in cell-size increments around the center, capped at
		/// MaxStackDetectGridSize steps each way. For example, bounds 1.0 wide with a 0.25 cell
		/// give maxX 4, so x runs from -4 to 4 (nine columns). A column keeps a point only where it
		/// hits one of the group's own products.
		/// </summary>
		public void PrepareRaycastGrid()
		{
			raycastGrid = new List<Vector3>();

			int maxX = Mathf.Min(Mathf.FloorToInt(bounds.size.x / Defaults.StackDetectGridCellSize), Defaults.MaxStackDetectGridSize);
			int maxZ = Mathf.Min(Mathf.FloorToInt(bounds.size.z / Defaults.StackDetectGridCellSize), Defaults.MaxStackDetectGridSize);

			for (float x = -maxX; x <= maxX; x++)
			{
				for (float z = -maxZ; z <= maxZ; z++)
				{
					if (CheckGridPoint(x * Defaults.StackDetectGridCellSize, z * Defaults.StackDetectGridCellSize, out Vector3 point))
					{
						raycastGrid.Add(point);
					}
				}
			}

			// A single product that jumps on things but yielded no underside point is reported as
			// an error.
			if (raycastGrid.Count == 0 && products.Count == 1 && products[0].SceneInstance.DoIJumpOnThings)
			{
				Debug.LogError("Product [" + products[0].BasePrefab.ID + "] (" + products[0].BasePrefab.name + ") " +
					"error: product's root pivot coordinate is outside of it's collider");
			}
		}

		/// <summary>
		/// Casts upward from y = -1 at the given offset from center and keeps the nearest hit on
		/// one of the group's own products with DoIJumpOnThings set. The point is stored in the
		/// first product's local space, so it follows that product's later moves and rotations.
		/// </summary>
		private bool CheckGridPoint(float x, float z, out Vector3 localBottomEdge)
		{
			Ray ray = new Ray(new Vector3(center.x + x, -1, center.z + z), Vector3.up);
			RaycastHit[] hits = Physics.SphereCastAll(ray, Defaults.StackDetectGridCellSize * 0.5f, float.MaxValue);
			RaycastHit? result = null;
			for (int i = 0; i < hits.Length; i++)
			{

				RotationRing rotationRing = hits[i].transform.GetComponentInParent<RotationRing>();
				ScaleHandler scaleHandler = hits[i].transform.GetComponentInParent<ScaleHandler>();
				if (!rotationRing && !scaleHandler)
				{
					ProductController hittedProductController = hits[i].transform.GetComponentInParent<ProductController>();
					if (hittedProductController
						&& products.Exists(p => p.SceneInstance == hittedProductController)
						&& hittedProductController.DoIJumpOnThings)
					{
						if (result != null)
						{
							// Keeps the closest hit; on equal distance the earlier hit stays.
							if (result.Value.distance <= hits[i].distance)
							{
								continue;
							}
						}
						result = hits[i];
					}
				}
			}

			if (result != null)
			{
				localBottomEdge = products[0].SceneInstance.transform.InverseTransformPoint(result.Value.point);
				return true;
			}

			localBottomEdge = Vector3.zero;
			return false;
		}

		private void Recalculate()
		{
			RecalculateCenter();
			RecalculateBounds();
			RecalculateRotationOffsets();
		}

		private void RecalculateCenter()
		{
			center = Vector3.zero;
			for (int i = 0; i < products.Count; i++)
			{
				center += products[i].SceneInstance.transform.position;
			}
			if (products.Count > 0)
				center /= products.Count;
		}

		/// <summary>
		/// Merges every product's collider bounds. With no products, the result is default bounds:
		/// zero size at the origin.
		/// </summary>
		private void RecalculateBounds()
		{
			Bounds? newBounds = null;
			for (int i = 0; i < products.Count; i++)
			{
				if (newBounds != null)
				{
					Bounds combinedBounds = newBounds.Value;
					combinedBounds.Encapsulate(products[i].SceneInstance.ColliderBounds);
					newBounds = combinedBounds;
				}
				else
				{
					newBounds = products[i].SceneInstance.ColliderBounds;
				}
			}

			bounds = newBounds.GetValueOrDefault();
		}

		/// <summary>
		/// Each offset is relative to the current rotationAroundY. For example, a product at 30 in
		/// a group at 10 stores 20.
		/// </summary>
		private void RecalculateRotationOffsets()
		{
			rotationOffsets = new Dictionary<int, float>();
			for (int i = 0; i < products.Count; i++)
			{
				rotationOffsets.Add(i, products[i].SceneInstance.transform.rotation.ToYRotation() - rotationAroundY);
			}
		}

		/// <summary>
		/// Removes the editor helpers only; the products' scene objects stay in place.
		/// </summary>
		internal void Die()
		{
			HideSelectionBox();
			DestroyScaleHandler();
			DestroyRotationRing();
		}

		/// <summary>
		/// True for zero or one product, or when every product shares the first product's groupId.
		/// </summary>
		internal bool ProductsBelongToSingleGroup()
		{
			if (products.Count < 2) return true;

			int firstID = products[0].groupId;
			foreach (var p in products)
			{
				if (firstID != p.groupId) return false;
			}

			return true;
		}

		/// <summary>
		/// startPoint is the center at drag start; currentPoint is the accumulated target of all
		/// offsets made during the drag.
		/// </summary>
		struct DragData
		{
			public bool draggingNow;
			public Vector3 startPoint;
			public Vector3 currentPoint;
		}
	}
}
