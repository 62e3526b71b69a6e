/*
 * holds a placed product's identity, its option components and the widgets used to edit it.
 * Options are found by searching the children, inactive ones included, on every access, so any
 * query sees the components present at that moment. Bounds taken from the product's own colliders,
 * leaving out the rotation ring and scale handlers, feed the intersection tests, the ring's size
 * and the handlers' placement. Rotation and scaling then move the transform directly. Callbacks
 * queued with CallMeWhenInitialized run from Update once no option has an unset value.
 */
using System;
using System.Collections.Generic;
using IxvoNo.DTS.Products;
using IxvoNo.Interfaces.Products;
using IxvoNo.Interfaces.Products.Options;
using IxvoNo.Links;
using UnityEngine;
using UnityExtensions.Extensions;

namespace IxvoNo.SceneControllers
{
	/// <summary>
	/// the root of a product template and of each product placed in the scene: its options, colliders and editing widgets
	/// </summary>
	[DisallowMultipleComponent]
	public class ProductController : MonoBehaviour, IProduct
	{
		public string ID;

		/// <summary>
		/// with snapping on, a rotation within 5° of a multiple of 90° is set to that multiple.
		/// </summary>
		private const float RotationSnapAngle = 90f;
		private const float RotationSnapThreshold = 5f;

		/// <summary>
		/// callbacks waiting for every option to have a value; Update empties the list when they
		/// run.
		/// </summary>
		private readonly List<Action> onInitialized = new List<Action>();
		private RotationRing rotationRing;
		private readonly List<ScaleHandler> scaleHandlers = new List<ScaleHandler>();
		private bool selectionBoxShown;

		/// <summary>
		/// a new list on every access, including options on inactive children.
		/// </summary>
		public List<ProductControllerOptionBase> AllOptions => new List<ProductControllerOptionBase>(GetComponentsInChildren<ProductControllerOptionBase>(true));

		public bool SelectionBoxShown => selectionBoxShown;

		public bool SnappingEnabled => AllOptions.Exists(x => x is ISnappingSwitcher && ((ISnappingSwitcher)x).ValueBool);

		public bool AreThingsJumpOnMe
		{
			get
			{
				// false when the product has no such option.
				var option = GetComponentInChildren<ProductControllerOptionThingsJumpOnMeSwitcher>(true);
				return option != null && option.ValueBool;
			}
		}

		public bool DoIJumpOnThings
		{
			get
			{
				// unlike the switch above, a missing option counts as on.
				var option = GetComponentInChildren<ProductControllerOptionIJumpOnThingsSwitcher>(true);
				return option == null || option.ValueBool;
			}
		}

		/// <summary>
		/// the world bounds of the product's own colliders (not those of its widgets)
		/// </summary>
		public Bounds ColliderBounds
		{
			get
			{
				Bounds? result = null;
				foreach (var collider in GetComponentsInChildren<Collider>())
				{
					// disabled colliders, inactive objects (GetComponentsInChildren without true
					// skips them) and anything under a rotation ring or scale handler are left
					// out.
					if (!collider.enabled || collider.GetComponentInParent<RotationRing>() || collider.GetComponentInParent<ScaleHandler>())
						continue;
					if (result == null)
						result = collider.bounds;
					else
					{
						var bounds = result.Value;
						bounds.Encapsulate(collider.bounds);
						result = bounds;
					}
				}
				// with no colliders, the bounds are empty and sit at the product's position.
				return result ?? new Bounds(transform.position, Vector3.zero);
			}
		}

		private void Update()
		{
			// with no options this holds on the first Update; the callbacks are copied and the
			// queue cleared before they run, so a callback queued from inside another one waits
			// for a later frame.
			if (onInitialized.Count > 0 && AllOptions.TrueForAll(x => !x.HasUnsetValue))
			{
				var actions = new List<Action>(onInitialized);
				onInitialized.Clear();
				actions.ForEach(a => a());
			}
		}

		/// <summary>
		/// the action never runs at once, even when every value is already set; the earliest it can
		/// run is the next Update.
		/// </summary>
		public void CallMeWhenInitialized(Action action)
		{
			onInitialized.Add(action);
		}

		public Dictionary<string, string> GetProductOptionValues()
		{
			var values = new Dictionary<string, string>();
			// options with an empty ID are skipped; among options sharing an ID, the one found
			// last wins.
			foreach (var option in AllOptions)
				if (!string.IsNullOrEmpty(option.ID))
					values[option.ID] = option.Value;
			return values;
		}

		public void AddArtboardElements(List<ArtboardElement> elements)
		{
			foreach (var option in AllOptions)
				if (option is IArtboard)
					((IArtboard)option).AddArtboardElements(elements);
		}

		public bool Intersects(ProductController other)
		{
			// compares axis-aligned world boxes, not the exact shapes, so rotated products count
			// as intersecting whenever their boxes overlap.
			return other != null && ColliderBounds.Intersects(other.ColliderBounds);
		}

		/// <summary>
		/// turns the product about the vertical through the pivot to the given angle; with snapping, angles near a right angle become it
		/// </summary>
		public void ApplyRotation(float angleY, Vector3 pivot, bool snapping)
		{
			if (snapping)
			{
				// example: 87 rounds to 90 and is within 5, so it becomes 90; 80 also rounds to 90
				// but is 10 away, so it stays 80.
				float snapped = Mathf.Round(angleY / RotationSnapAngle) * RotationSnapAngle;
				if (Mathf.Abs(snapped - angleY) < RotationSnapThreshold)
					angleY = snapped;
			}
			// angleY is absolute; delta is the change from the current rotation, and applying it
			// to the offset from the pivot makes the product orbit the pivot.
			Quaternion delta = QuaternionExtensions.FromYRotation(angleY) * Quaternion.Inverse(transform.rotation);
			transform.position = pivot + delta * (transform.position - pivot);
			transform.rotation = QuaternionExtensions.FromYRotation(angleY);
		}

		/// <summary>
		/// scales the target (the product itself when none), keeping the joint point where it is; the main scale goes to the options
		/// </summary>
		public void ApplyNewScale(Transform target, bool isMain, Vector3 scale, Vector3? jointPoint)
		{
			if (target == null)
				target = transform;
			// the joint is taken in the target's space before scaling and put back after. Scaling
			// from 1 to 2 along X with the joint on the left face at x = -0.5 moves that face to
			// -1, so the product shifts by +0.5. The shift always goes to the product's own
			// transform, even when the target is a child.
			Vector3 localJoint = jointPoint.HasValue ? target.InverseTransformPoint(jointPoint.Value) : Vector3.zero;
			target.localScale = scale;
			if (jointPoint.HasValue)
				transform.position += jointPoint.Value - target.TransformPoint(localJoint);
			// only the main scale reaches the options.
			if (isMain)
				foreach (var option in AllOptions)
					option.ProductScaleChanged(scale);
		}

		public void CreateSelectionBox()
		{
			SetLayer(Root.Root.GlobalConfig.scene.productLayerSelected);
			selectionBoxShown = true;
		}

		public void HideSelectionBox()
		{
			SetLayer(Root.Root.GlobalConfig.scene.productLayerNormal);
			selectionBoxShown = false;
		}

		private void SetLayer(string layerName)
		{
			// an empty or unknown layer name leaves every layer as it is.
			int layer = string.IsNullOrEmpty(layerName) ? -1 : LayerMask.NameToLayer(layerName);
			if (layer < 0)
				return;
			// only objects that carry a renderer change layer, inactive ones included.
			foreach (var renderer in GetComponentsInChildren<Renderer>(true))
				renderer.gameObject.layer = layer;
		}

		public void CreateRotationRing(RotationRing prefab, Vector3 center)
		{
			// any earlier ring is removed first, and a null prefab leaves the product with none.
			DestroyRotationRing();
			if (prefab == null)
				return;
			rotationRing = Instantiate(prefab);
			rotationRing.gameObject.SetActive(true);
			rotationRing.Place(this, center, ColliderBounds.size);
		}

		public void DestroyRotationRing()
		{
			if (rotationRing)
				Destroy(rotationRing.gameObject);
			rotationRing = null;
		}

		/// <summary>
		/// a handler on each side that a sizer option lets grow: ±X and ±Z on the sides, +Y on the top
		/// </summary>
		public void CreateScaleHandlers(ScaleHandler prefab)
		{
			DestroyScaleHandlers();
			if (prefab == null)
				return;
			// the axes are the union of what every IResizable option allows; X and Z get two
			// handlers each and Y one on top, so there are at most five.
			bool x = false, y = false, z = false;
			foreach (var option in AllOptions)
			{
				if (option is IResizable)
				{
					var resizable = (IResizable)option;
					x |= resizable.IsAxisResizable(Interfaces.Scene.Camera.Axis.X);
					y |= resizable.IsAxisResizable(Interfaces.Scene.Camera.Axis.Y);
					z |= resizable.IsAxisResizable(Interfaces.Scene.Camera.Axis.Z);
				}
			}
			if (x)
			{
				AddScaleHandler(prefab, Vector3.right, false);
				AddScaleHandler(prefab, Vector3.left, false);
			}
			if (z)
			{
				AddScaleHandler(prefab, Vector3.forward, false);
				AddScaleHandler(prefab, Vector3.back, false);
			}
			if (y)
				AddScaleHandler(prefab, Vector3.up, true);
		}

		private void AddScaleHandler(ScaleHandler prefab, Vector3 localSide, bool vertical)
		{
			Bounds local = LocalColliderBounds();
			// the centre of that face of the local collider box: with the box centred at (0, 0.5,
			// 0) and extents (0.5, 0.5, 0.5), Vector3.right gives (0.5, 0.5, 0).
			Vector3 localPoint = local.center + Vector3.Scale(localSide, local.extents);
			// the axis is the side with its sign dropped, so left and right both give (1, 0, 0).
			Vector3 axis = new Vector3(Mathf.Abs(localSide.x), Mathf.Abs(localSide.y), Mathf.Abs(localSide.z));
			var handler = Instantiate(prefab);
			handler.gameObject.SetActive(true);
			handler.Place(this, transform.TransformPoint(localPoint), transform.rotation * localSide, axis, vertical);
			scaleHandlers.Add(handler);
		}

		/// <summary>
		/// the bounds of the product's own box colliders in its own space
		/// </summary>
		private Bounds LocalColliderBounds()
		{
			Bounds? result = null;
			foreach (var box in GetComponentsInChildren<BoxCollider>())
			{
				if (!box.enabled || box.GetComponentInParent<RotationRing>() || box.GetComponentInParent<ScaleHandler>())
					continue;
				// each of the box's 8 corners is brought into the product's space, with bits 0, 1
				// and 2 of the index choosing the sign on X, Y and Z, so rotated or scaled child
				// boxes still give their true extent.
				for (int corner = 0; corner < 8; corner++)
				{
					Vector3 offset = Vector3.Scale(box.size * 0.5f, new Vector3((corner & 1) == 0 ? -1 : 1, (corner & 2) == 0 ? -1 : 1, (corner & 4) == 0 ? -1 : 1));
					Vector3 point = transform.InverseTransformPoint(box.transform.TransformPoint(box.center + offset));
					if (result == null)
						result = new Bounds(point, Vector3.zero);
					else
					{
						var bounds = result.Value;
						bounds.Encapsulate(point);
						result = bounds;
					}
				}
			}
			// with no boxes, the bounds are empty at the local origin.
			return result ?? new Bounds(Vector3.zero, Vector3.zero);
		}

		public Vector3 GetOppositeScaleHandlerPosition(ScaleHandler handler)
		{
			// looks for a handler pointing the opposite way (dot below -0.99); the top handler has
			// none, so its position is mirrored through the bounds centre: top at y = 2 with the
			// centre at y = 1 gives y = 0.
			var opposite = scaleHandlers.Find(x => x != handler && Vector3.Dot(x.GetForwardDirection(), handler.GetForwardDirection()) < -0.99f);
			return opposite ? opposite.transform.position : ColliderBounds.center - (handler.transform.position - ColliderBounds.center);
		}

		public void DestroyScaleHandlers()
		{
			// handlers already destroyed are skipped, and the list is cleared either way.
			foreach (var handler in scaleHandlers)
				if (handler)
					Destroy(handler.gameObject);
			scaleHandlers.Clear();
		}

		#region IProduct

		public string GetID()
		{
			return ID;
		}

		public LinkToProductOption[] GetAllOptionIds()
		{
			return AllOptions.ConvertAll(x => new LinkToProductOption(x.ID)).ToArray();
		}

		public IBaseOption GetOption(LinkToProductOption link)
		{
			// the first option whose ID equals the link's raw ID, or null if none matches; a null
			// link gives null.
			return link == null ? null : AllOptions.Find(x => x.ID == link.RawId);
		}

		#endregion

		private void OnDestroy()
		{
			// the ring and handlers are separate instances, so they are removed along with the
			// product.
			DestroyRotationRing();
			DestroyScaleHandlers();
		}
	}
}
