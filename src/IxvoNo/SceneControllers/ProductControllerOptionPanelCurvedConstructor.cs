/*
 * Builds a curved panel surface from pooled copies of three template colliders: full-height tiles,
 * an optional half-height top row, and junction pieces at the tile corners. Setting
 * ValueVector3ElementsCount turns the requested counts into half-element steps, lays panels and
 * junctions along an arc of CurveRadius about the Y axis, and then sizes an optional product
 * collider and the listed transforms to the arc's bounding box. It also passes the flat surface
 * size to a banner option and rebakes each MeshBaker. UVs are rewritten by unrolling every vertex
 * back to flat coordinates. Start creates the snapping controller that ApplyJunctions fills with
 * the bottom row of junctions.
 */
using IxvoNo.DTS;
using IxvoNo.Extensions;
using IxvoNo.Root;
using UnityEngine;
using IxvoNo.Data.Enums;
using IxvoNo.DTS.Localization;
using System;
using System.Collections.Generic;
using IxvoNo.Graphics;
using UnityExtensions.Extensions;

namespace IxvoNo.SceneControllers
{
	/// <summary>
	/// This is option is used to make curved surface as panel or baner with a flexible size on X axis.
	/// The size on Y axis can be fixed or flexible
	/// </summary>
	public class ProductControllerOptionPanelCurvedConstructor : ProductControllerOptionBase
	{
		/// <summary>
		/// Per-axis rule: when Resize is false the axis always uses DefaultSize, otherwise the
		/// requested count is capped at MaxSize.
		/// </summary>
		[Serializable]
		public struct AxisSettings
		{
			public bool Resize;
			public float DefaultSize;
			public float MaxSize;
			public LocalizationKeyKeeper NameKey;
		}

		/// <summary>
		/// Makes a combined mesh of elements by X - axis
		/// </summary>
		public BoxCollider JunctionElement;

		/// <summary>
		/// Makes a combined mesh of elements by X and and Y axis. One element is full height
		/// </summary>
		public BoxCollider FullHeightElement;
		/// <summary>
		/// Makes a combined mesh of elements by X and and Y axis. This is a not full height element
		/// </summary>
		public BoxCollider HalfHeightElement;
		public BoxCollider ProductColliderToAdjustWithSize;
		/// <summary>
		/// Added to every Y position so the surface starts this far above the pivot; the UV Y step
		/// subtracts it back out.
		/// </summary>
		public float VerticalPivotOffset;
		/// <summary>
		/// Radius of the arc the surface bends along; the arc's centre sits at (0, 0,
		/// -CurveRadius), so the surface bows toward negative Z.
		/// </summary>
		public float CurveRadius;
		public Transform[] TransformsToScaleWithSize;
		public MeshBaker[] MeshBakers;
		public bool generateSnappingJoints;
		ProductControllerOptionSnappingSwitcher snappingController; 

		public AxisSettings AxisXSettings;
		public AxisSettings AxisYSettings;

		/// <summary>
		/// Counts in element units as last applied: X in whole steps, Y in half steps, Z kept at 0.
		/// </summary>
		private Vector3 currentValue;

		public AxisUsed AxisAllowedToScale
		{
			get
			{
				return (AxisXSettings.Resize ? AxisUsed.X : AxisUsed.None) | (AxisYSettings.Resize ? AxisUsed.Y : AxisUsed.None);
			}
		}
		/// <summary>
		/// Runs before any cloning so the clones that PreparePool makes inherit the disabled
		/// colliders.
		/// </summary>
		private void Start()
		{
			if (generateSnappingJoints)
			{
				snappingController = gameObject.AddMissingComponent<ProductControllerOptionSnappingSwitcher>();
			}

			//Disable the collider before cloning or you will get a lot of PhysX warnings in the console
			JunctionElement.enabled = FullHeightElement.enabled = HalfHeightElement.enabled = false;
		}

		public Vector3 ValueVector3ElementsCount
		{
			get
			{
				return currentValue;
			}
			set
			{
				// X only accepts whole elements, while Y may end in a half-height row.
				currentValue.x = ApplyElementsCount(AxisXSettings, value.x, false, out int elementsHalvesCountX);
				currentValue.y = ApplyElementsCount(AxisYSettings, value.y, true, out int elementsHalvesCountY);
				currentValue.z = 0;
				// Computes both the bounding size (chord and depth of the arc) and the flat
				// surface size; the steps below rely on both.
				ApplyPanels(elementsHalvesCountX, elementsHalvesCountY, out Vector3 size, out Vector3 surfaceSize);
				ApplyJunctions(elementsHalvesCountX, elementsHalvesCountY);

				if (ProductColliderToAdjustWithSize)
				{
					ProductColliderToAdjustWithSize.size = size;
					// Centre is half the height above the pivot offset and half the depth behind
					// the origin, matching the arc bending toward negative Z.
					ProductColliderToAdjustWithSize.center = new Vector3(0, size.y * 0.5f + VerticalPivotOffset, -size.z * 0.5f);
				}

				if (TransformsToScaleWithSize!=null)
				{
					for (int i = 0; i < TransformsToScaleWithSize.Length; i++)
					{
						if(TransformsToScaleWithSize[i])
						{
							// Children are scaled by the bounding size, so they are expected to be
							// unit-sized.
							TransformsToScaleWithSize[i].localScale = size;
						}
					}
				}

				//size not changing here to avoid changing of gizmo position
				var bannerMultiOption = gameObject.GetComponentAs<ProductControllerOptionBannerMulti>(false);
				if (bannerMultiOption)
				{
					bannerMultiOption.ProductScaleChanged(surfaceSize);
				}

				// Each baker is rebaked relative to this transform before its UVs are rewritten
				// from the new geometry.
				for (int i = 0; i < MeshBakers.Length; i++)
				{
					MeshBaker meshBaker = MeshBakers[i];
					var bakerTransform = meshBaker.transform;

					meshBaker.Bake(transform);
					// Each vertex is moved into this object's local space and unrolled with
					// FlatPosition. U = flatX / width + 0.5 maps the centred width onto 0..1
					// (width 4, flat x 1 gives 0.75), and V = (flatY - offset) / height.
					meshBaker.UpdateUV1((localPos, originUV) =>
					{
						var newUv = originUV;
						localPos = transform.InverseTransformPoint(bakerTransform.TransformPoint(localPos));
						switch (meshBaker.mirrorXMode)
						{
							//revert X pos after it changed by InverseTransformPoint
							case MeshBaker.MirrorXMode.Legacy:
								// In Legacy mode only the baker at index 1 gets its X flipped.
								if (i == 1)
								{
									localPos.x = -localPos.x;
								}
								break;
							case MeshBaker.MirrorXMode.Mirror:
								localPos.x = -localPos.x;
								break;
						}
						var flatPos = FlatPosition(localPos);
						if (meshBaker.recalculateUVX)
						{
							newUv.x = flatPos.x / surfaceSize.x + 0.5f;
						}
						if (meshBaker.recalculateUVY)
						{
							newUv.y = (flatPos.y - VerticalPivotOffset) / surfaceSize.y;
						}
						return newUv;
					});
				}
			}
		}

		/// <summary>
		/// Treats flat X as arc length: the angle is x / R radians, the point (0, y, z + R) is
		/// rotated about Y, and then it is shifted back by R so that x = 0 stays at the origin. For
		/// example, R = 2 and x = π gives 90° and returns (2, y, -2). The rotation is returned so
		/// that the element faces along the arc.
		/// </summary>
		private Vector3 CurvedPosition(Vector3 flatPosition, out Quaternion rotation)
		{
			var angle = flatPosition.x / CurveRadius * Mathf.Rad2Deg;
			rotation = Quaternion.AngleAxis(angle, Vector3.up);
			return rotation * new Vector3(0, flatPosition.y, flatPosition.z + CurveRadius) - new Vector3(0, 0, CurveRadius);
		}

		/// <summary>
		/// Inverse of CurvedPosition: takes the angle of (x, z + R) from forward, which
		/// Vector3.Angle gives as 0–180°, signs it by x and converts it back to arc length. The
		/// radial distance minus R becomes the flat Z.
		/// </summary>
		private Vector3 FlatPosition(Vector3 curvedPosition)
		{
			var position = new Vector3(curvedPosition.x, 0, curvedPosition.z + CurveRadius);
			var angle = Vector3.Angle(position, Vector3.forward) * Mathf.Sign(curvedPosition.x);

			return new Vector3(CurveRadius * angle * Mathf.Deg2Rad, curvedPosition.y, position.magnitude - CurveRadius);
		}

		/// <summary>
		/// Junctions sit on the tile grid lines: (fullX + 1) columns by (rows + 1) lines, where a
		/// half row counts as a row. For example, 4 X halves and 3 Y halves give 2 tiles and 2
		/// rows, so 3 × 3 = 9 junctions.
		/// </summary>
		private void ApplyJunctions(int elementsHalvesCountX, int elementsHalvesCountY)
		{
			bool isOddY = elementsHalvesCountY % 2 == 1;
			int elementsFullCountY = (elementsHalvesCountY >> 1) + (isOddY ? 1 : 0);
			int elementsFullCountX = elementsHalvesCountX >> 1;//division to 2 has a greater speed

			PreparePool(junctionElements, JunctionElement, (elementsFullCountX + 1) * (elementsFullCountY + 1));

			if (generateSnappingJoints)
			{
				// A fresh list is filled on every layout so that stale points from a previous size
				// are dropped.
				snappingController.SnappingPoints = new List<Transform>();
			}

			for (int x = 0; x <= elementsFullCountX; x++)
			{
				// Column lines run from -fullX/2 to +fullX/2 tile widths, centred on the origin;
				// two tiles give -1, 0 and 1.
				float xPos = FullHeightElement.size.x * (-elementsFullCountX * 0.5f + x);

				for (int y = 0; y <= elementsFullCountY; y++)
				{
					float yPos = FullHeightElement.size.y * y + VerticalPivotOffset;

					// With an odd half count, the top line sits at the top of the half-height row
					// instead of a full row above.
					if (isOddY && y == elementsFullCountY)
					{
						yPos = FullHeightElement.size.y * (y - 1) + HalfHeightElement.size.y + VerticalPivotOffset;
					}

					Quaternion rotation;
					// Pool index is column-major: x * (lines per column) + y.
					junctionElements[x * (elementsFullCountY + 1) + y].transform.localPosition = CurvedPosition(new Vector3(xPos, yPos, 0), out rotation);
					junctionElements[x * (elementsFullCountY + 1) + y].transform.localRotation = rotation;

					//snapping is not precise Y but since this is curved thing then show this position looks much better and works better as hint
					if (generateSnappingJoints && y == 0)
					{
						snappingController.SnappingPoints.Add(junctionElements[x * (elementsFullCountY + 1) + y].transform);
					}
				}
			}

			//force snapping options to update its points
			if (generateSnappingJoints)
			{
				snappingController.NotifyAboutSnapPointsUpdate();
			}
		}

		/// <summary>
		/// Lays out whole tiles as halves / 2 rows; an odd Y half count adds one half-height tile
		/// on top of each column. X halves are always even here, so fullX is the requested whole
		/// count, and 3 Y halves give 1 full row plus a half row.
		/// </summary>
		private void ApplyPanels(int elementsHalvesCountX, int elementsHalvesCountY, out Vector3 boundsSize, out Vector3 surfaceSize)
		{
			bool isOddY = elementsHalvesCountY % 2 == 1;
			int elementsFullCountY = elementsHalvesCountY >> 1;
			int elementsFullCountX = elementsHalvesCountX >> 1;

			PreparePool(fullHeightElements, FullHeightElement, elementsFullCountX * elementsFullCountY);
			PreparePool(halfHeightElements, HalfHeightElement, isOddY ? elementsFullCountX : 0);
			for (int x = 0; x < elementsFullCountX; x++)
			{
				// Tile centres run from -(n-1)/2 to (n-1)/2 widths, half a tile inside the
				// junction lines.
				float xPos = FullHeightElement.size.x * (-(elementsFullCountX - 1) * 0.5f + x);

				for (int y = 0; y < elementsFullCountY; y++)
				{
					float yPos = FullHeightElement.size.y * (0.5f + y) + VerticalPivotOffset;

					Quaternion rotation;
					fullHeightElements[x * elementsFullCountY + y].transform.localPosition = CurvedPosition(new Vector3(xPos, yPos, 0), out rotation);
					fullHeightElements[x * elementsFullCountY + y].transform.localRotation = rotation;
				}

				if (isOddY)
				{
					float halfElementYPos = FullHeightElement.size.y * elementsFullCountY + HalfHeightElement.size.y * 0.5f + VerticalPivotOffset;
					Quaternion rotation;
					halfHeightElements[x].transform.localPosition = CurvedPosition(new Vector3(xPos, halfElementYPos, 0), out rotation);
					halfHeightElements[x].transform.localRotation = rotation;
				}
			}

			// Flat, unbent width and height of the surface, used for UVs and the banner option.
			surfaceSize = new Vector3(elementsFullCountX * FullHeightElement.size.x, elementsFullCountY * FullHeightElement.size.y + (isOddY ? HalfHeightElement.size.y : 0), 0);
			boundsSize = CalcBoundsSize(surfaceSize);
		}

		/// <summary>
		/// The arc's central angle is θ = width / R. The bounding width is the chord 2R·sin(θ/2),
		/// held at 2R once θ passes π, and the depth is the sagitta R(1 - cos(θ/2)), held at 2R
		/// beyond a full turn. For example, R = 2 and width 2π give θ = π, width 4 and depth 2.
		/// </summary>
		private Vector3 CalcBoundsSize(Vector3 surfaceSize)
		{
			var lengthAngle = surfaceSize.x / CurveRadius;

			Vector3 result;
			result.x = CurveRadius * 2 * (lengthAngle > Mathf.PI ? 1 : Mathf.Sin(lengthAngle * 0.5f));
			result.y = surfaceSize.y;
			result.z = CurveRadius * (lengthAngle > Mathf.PI * 2 ? 2 : (1 - Mathf.Cos(lengthAngle * 0.5f)));

			return result;
		}

		/// <summary>
		/// The template itself fills slot 0, and copies get the same parent and local transform.
		/// The pool never shrinks: surplus entries are deactivated, and a requirement of 0 hides
		/// even the template.
		/// </summary>
		private void PreparePool(List<BoxCollider> pool, BoxCollider prefab, int elementsRequired)
		{
			if (pool.Count == 0)
			{
				pool.Add(prefab);
			}

			while (pool.Count < elementsRequired)
			{
				var copy = Instantiate(prefab);
				copy.transform.SetParent(prefab.transform.parent);
				copy.transform.localRotation = prefab.transform.localRotation;
				copy.transform.localScale = prefab.transform.localScale;
				copy.transform.localPosition = prefab.transform.localPosition;
				pool.Add(copy);
			}

			//deactivate last elements
			for (int i = 0; i < pool.Count; i++)
			{
				pool[i].gameObject.SetActive(i < elementsRequired);
			}
		}

		/// <summary>
		/// One pool per element role; after the first layout each pool's first entry is the scene
		/// template itself.
		/// </summary>
		private List<BoxCollider> junctionElements = new List<BoxCollider>();
		private List<BoxCollider> fullHeightElements = new List<BoxCollider>();
		private List<BoxCollider> halfHeightElements = new List<BoxCollider>();

		//count can be 1.25(means 1+0.5+0.25)
		private float ApplyElementsCount(AxisSettings settings, float newSizeValue, bool allowHalves, out int elementsHalvesCount)
		{
			// A non-resizable axis ignores the requested value entirely.
			if (!settings.Resize)
			{
				newSizeValue = settings.DefaultSize;
			}
			else
			{
				newSizeValue = Mathf.Min(newSizeValue, settings.MaxSize);
			}

			if (allowHalves)
			{
				// Y rounds to half steps with a minimum of one half; for example, 1.3 gives
				// round(2.6) = 3 halves, so the count is 1.5.
				elementsHalvesCount = Mathf.Max(Mathf.RoundToInt(newSizeValue * 2), 1);
			}
			else
			{
				// X rounds to whole elements with a minimum of one; for example, 1.3 gives 1
				// element, which is 2 halves.
				elementsHalvesCount = Mathf.Max(Mathf.RoundToInt(newSizeValue), 1) * 2;
			}
			return elementsHalvesCount * 0.5f;
		}

		protected override string GetValue()
		{
			return Serializator.Vector3ToString(ValueVector3ElementsCount);
		}

		protected override void SetValue(string newValue)
		{
			Vector3 vectorValue;
			// An unparsable string falls back to both axes' default sizes.
			ValueVector3ElementsCount = Serializator.TryStringToVector3(newValue, out vectorValue) ? vectorValue : new Vector3(AxisXSettings.DefaultSize, AxisYSettings.DefaultSize, 0);
		}
	}
}
