/*
 * Resizes one chosen transform per axis within per-axis limits and exposes each axis's size as an
 * observable value. Sizes are stored internally with a per-axis offset added and shown without it.
 * The setter applies axis dependencies in user units, clamps each axis, scales the target by size
 * / InitialSize, and counter-scales excluded transforms so they keep their size on filtered-out
 * axes. Drag resizing goes through ApplyDeltaScale, which holds the joint point only while the
 * setter runs.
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
using UnityExtensions.Extensions;

namespace IxvoNo.SceneControllers
{
	public class ProductControllerOptionPartialSizer : ProductControllerOptionBase, IResizable
	{
		/// <summary>
		/// When Scale is false the axis keeps its initial size; Max and Min switch their limits on.
		/// </summary>
		[System.Serializable]
		public struct AxisSettings
		{
			public bool Scale;
			public bool Max;
			public float MaxLimit;
			public bool Min;
			public float MinLimit;
			/// <summary>
			/// This is a offset between internal size values and user friently values for UI. Needed because absolute scale cannot be 0 or below.
			/// </summary>
			public float InternalValueOffset;
		}

		/// <summary>
		/// While the source axis is above sourceAxisMin, the dependent axis is clamped to
		/// [dependentAxisMin, dependentAxisMax], both in user units without the offset.
		/// </summary>
		[System.Serializable]
		public struct AxisDependency
		{
			public AxisUsed sourceAxis;
			public float sourceAxisMin;
			public AxisUsed dependentAxis;
			public float dependentAxisMin;
			public float dependentAxisMax;
		}

		/// <summary>
		/// A child whose scale is undone on every axis not listed in axisApplyFilter.
		/// </summary>
		[System.Serializable]
		public class Exclusion
		{
			public Transform exclusionTransform;
			public AxisUsed axisApplyFilter;
		}

		public LocalizationKeyKeeper NameKey;
		public Vector3 InitialSize;
		public AxisSettings AxisXSettings;
		public AxisSettings AxisYSettings;
		public AxisSettings AxisZSettings;
		public AxisDependency[] AxisDependencies;

		public Transform TransformToScale;
		public Exclusion[] Exclusions; 

		/// <summary>
		/// Internal sizes that include InternalValueOffset.
		/// </summary>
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
				return (AxisXSettings.Scale ? AxisUsed.X : AxisUsed.None)
					| (AxisYSettings.Scale ? AxisUsed.Y : AxisUsed.None)
					| (AxisZSettings.Scale ? AxisUsed.Z : AxisUsed.None);
			}
		}

		public Vector3 ValueVector3Size
		{
			get
			{
				return new Vector3(sizeX.Value - AxisXSettings.InternalValueOffset, sizeY.Value - AxisYSettings.InternalValueOffset, sizeZ.Value - AxisZSettings.InternalValueOffset);
			}
			set
			{
				if (AxisDependencies != null)
				{
					foreach (var axisDependency in AxisDependencies)
					{
						// Dependencies are applied in array order, so a later one sees values
						// already changed by an earlier one.
						if (value.GetAxisValue(axisDependency.sourceAxis) > axisDependency.sourceAxisMin)
						{
							var dependentValue = value.GetAxisValue(axisDependency.dependentAxis);
							dependentValue = Mathf.Clamp(dependentValue, axisDependency.dependentAxisMin, axisDependency.dependentAxisMax);
							value = value.ChangeAxisValue(axisDependency.dependentAxis, dependentValue);
						}
					}
				}

				// The offset is added before clamping, so the limits are in internal units; with
				// an offset of 1, a user value of 0 is stored as 1.
				sizeX.Set(ApplySize(AxisXSettings, value.x + AxisXSettings.InternalValueOffset, InitialSize.x));
				sizeY.Set(ApplySize(AxisYSettings, value.y + AxisYSettings.InternalValueOffset, InitialSize.y));
				sizeZ.Set(ApplySize(AxisZSettings, value.z + AxisZSettings.InternalValueOffset, InitialSize.z));

				var newScale = Vector3.one;
				// InitialSize is in internal units; an initial size of 2 and a stored size of 3
				// give a scale of 1.5.
				newScale.x = sizeX.Value / InitialSize.x;
				newScale.y = sizeY.Value / InitialSize.y;
				newScale.z = sizeZ.Value / InitialSize.z;

				ProductController.ApplyNewScale(TransformToScale, true, newScale, overriddenJointPoint);

				if (Exclusions != null)
				{
					for (int i = 0; i < Exclusions.Length; i++)
					{
						Exclusion exclusion = Exclusions[i];
						if(exclusion.exclusionTransform)
						{
							var exclusionScale = Vector3.one;
							if ((exclusion.axisApplyFilter & AxisUsed.X) == AxisUsed.None)
							{
								// Inverse of the parent scale, so a doubled X gives the child 0.5
								// and its world size is unchanged.
								exclusionScale.x = 1.0f/newScale.x;
							}
							if ((exclusion.axisApplyFilter & AxisUsed.Y) == AxisUsed.None)
							{
								exclusionScale.y = 1.0f/newScale.y;
							}
							if ((exclusion.axisApplyFilter & AxisUsed.Z) == AxisUsed.None)
							{
								exclusionScale.z = 1.0f/newScale.z;
							}
							ProductController.ApplyNewScale(exclusion.exclusionTransform, false, exclusionScale, null);
						}
					}
				}
			}
		}

		/// <summary>
		/// Max is applied before Min, so Min wins if the limits cross; the global floor then keeps
		/// the scale above zero.
		/// </summary>
		private float ApplySize(AxisSettings settings, float newValue, float initialValue)
		{
			if (settings.Scale)
			{
				if (settings.Max)
				{
					newValue = Mathf.Min(settings.MaxLimit, newValue);
				}
				if (settings.Min)
				{
					newValue = Mathf.Max(settings.MinLimit, newValue);
				}
				newValue = Mathf.Max(Defaults.MinProductScaleValue, newValue);
				return newValue;
			}
			return initialValue;
		}

		protected override string GetValue()
		{
			return Serializator.Vector3ToString(ValueVector3Size);
		}

		protected override void SetValue(string newValue)
		{
			Vector3 vectorValue;
			// The fallback subtracts the offsets that the setter adds back, so a failed parse
			// restores InitialSize and a scale of 1.
			ValueVector3Size = Serializator.TryStringToVector3(newValue, out vectorValue) ? vectorValue
				: InitialSize - new Vector3(AxisXSettings.InternalValueOffset, AxisYSettings.InternalValueOffset, AxisZSettings.InternalValueOffset);
		}

		public void ApplyDeltaScale(Vector3 absoluteScaleDelta, Vector3? jointPoint)
		{
			// The joint point is only visible to ApplyNewScale during this one assignment.
			overriddenJointPoint = jointPoint;
			ValueVector3Size += absoluteScaleDelta;
			overriddenJointPoint = null;
		}

		public bool IsAxisResizable(Axis axis)
		{
			switch (axis)
			{
				case Axis.X:
					return AxisXSettings.Scale;
				case Axis.Y:
					return AxisYSettings.Scale;
				case Axis.Z:
					return AxisZSettings.Scale;
				default:
					return false;
			}
		}

		/// <summary>
		/// Returns the internal values, which include the offset; unsupported axes log an error and
		/// return null.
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
