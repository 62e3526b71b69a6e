/*
 * Stores a requested absolute size per axis in observable values, floored at the minimum product
 * scale, and rescales the product by size / InitialSize. Only axes enabled by the ScaleBy flags
 * change scale; the others stay at 1 even though their size is still stored. ApplyDeltaScale adds
 * a drag delta and passes the joint point through for that one update.
 */
using IxvoNo.Common;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.Data;
using IxvoNo.Data.Enums;
using IxvoNo.DTS;
using IxvoNo.DTS.Localization;
using IxvoNo.Interfaces.Products.Options;
using IxvoNo.Interfaces.Scene.Camera;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
	public class ProductControllerOptionSizer : ProductControllerOptionBase, IResizable
	{
		public LocalizationKeyKeeper NameKey;
		public Vector3 InitialSize;
		public bool ScaleByX;
		public bool ScaleByY;
		public bool ScaleByZ;

		private readonly StatefulEventInt<float> sizeX = StatefulEventInt.Create(0f);
		private readonly StatefulEventInt<float> sizeY = StatefulEventInt.Create(0f);
		private readonly StatefulEventInt<float> sizeZ = StatefulEventInt.Create(0f);

		//the value is not null when the size is changing with user scaling (drum scale)
		//in this case we need to preserve gizmo joint point(snap plane point), otherwise it flies and user location becomes wrong
		private Vector3? overriddenJointPoint = null;

		public AxisUsed AxisAllowedToScale
		{
			get
			{
				return (ScaleByX ? AxisUsed.X : AxisUsed.None)
					| (ScaleByY ? AxisUsed.Y : AxisUsed.None)
					| (ScaleByZ ? AxisUsed.Z : AxisUsed.None);
			}
		}

		private Vector3 currentValue
		{
			get
			{
				return new Vector3(sizeX.Value, sizeY.Value, sizeZ.Value);
			}
		}

		public Vector3 ValueVector3Size
		{
			get
			{
				return currentValue;
			}
			set
			{
				// Every axis is stored even when its scaling is off, so GetAxisSize still reports
				// it.
				sizeX.Set(Mathf.Max(Defaults.MinProductScaleValue, value.x));
				sizeY.Set(Mathf.Max(Defaults.MinProductScaleValue, value.y));
				sizeZ.Set(Mathf.Max(Defaults.MinProductScaleValue, value.z));

				var newScale = Vector3.one;

				if ((AxisAllowedToScale & AxisUsed.X) != AxisUsed.None)
				{
					// For example, InitialSize.x of 2 and a size of 3 give a scale of 1.5.
					newScale.x = currentValue.x / InitialSize.x;
				}
				if ((AxisAllowedToScale & AxisUsed.Y) != AxisUsed.None)
				{
					newScale.y = currentValue.y / InitialSize.y;
				}
				if ((AxisAllowedToScale & AxisUsed.Z) != AxisUsed.None)
				{
					newScale.z = currentValue.z / InitialSize.z;
				}

				// No specific transform is passed, and the joint point is non-null only during
				// ApplyDeltaScale.
				ProductController.ApplyNewScale(null, true, newScale, overriddenJointPoint);
			}
		}

		protected override string GetValue()
		{
			return Serializator.Vector3ToString(ValueVector3Size);
		}

		protected override void SetValue(string newValue)
		{
			Vector3 vectorValue;
			// An unparsable string restores InitialSize, which gives a scale of 1 on every enabled
			// axis.
			ValueVector3Size = Serializator.TryStringToVector3(newValue, out vectorValue) ? vectorValue : InitialSize;
		}

		public void ApplyDeltaScale(Vector3 absoluteScaleDelta, Vector3? jointPoint)
		{
			overriddenJointPoint = jointPoint;
			ValueVector3Size += absoluteScaleDelta;
			overriddenJointPoint = null;
		}
		
		public bool IsAxisResizable(Axis axis)
		{
			switch (axis)
			{
				case Axis.X:
					return ScaleByX;
				case Axis.Y:
					return ScaleByY;
				case Axis.Z:
					return ScaleByZ;
				default:
					return false;
			}
		}

		/// <summary>
		/// Unsupported axes log an error and return null.
		/// </summary>
		public IStatefulEvent<float> GetAxisSize(Axis axis)
		{
			switch (axis)
			{
				case Axis.X:
					return sizeX;
				case Axis.Y:
					return sizeY;
				case Axis.Z:
					return sizeZ;
				default:
					Debug.LogErrorFormat("not supported for axis {0}", axis);
					return null;
			}
		}
	}
}
