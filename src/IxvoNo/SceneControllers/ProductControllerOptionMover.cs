/*
 * Slides Target along LocalDirection by a distance clamped to MinValue..MaxValue. The distance is
 * measured from where the target sat the first time the value was set. The value is saved as text
 * through Serializator, with DefaultValue when parsing fails.
 */
using IxvoNo.DTS;
using IxvoNo.DTS.Localization;
using IxvoNo.uGUIForms.Controls;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
	/// <summary>
	/// moves a part along a local direction by a value between MinValue and MaxValue
	/// </summary>
	public class ProductControllerOptionMover : ProductControllerOptionBase
	{
		public LocalizationKeyKeeper NameKey;
		public SliderControl.SliderControlModes SliderMode = SliderControl.SliderControlModes.Units;
		public float DefaultValue;
		public float MinValue;
		public float MaxValue = 1;
		public Transform Target;
		public Vector3 LocalDirection = Vector3.up;

		private float valueFloat;
		/// <summary>
		/// Captured on the first set while Target exists and never refreshed. With direction
		/// (0,1,0) and value 0.3, the target sits 0.3 above that first position; a longer direction
		/// scales the distance.
		/// </summary>
		private Vector3? origin;

		public float ValueFloat
		{
			get { return valueFloat; }
			set
			{
				valueFloat = Mathf.Clamp(value, MinValue, MaxValue);
				if (Target)
				{
					if (origin == null)
						origin = Target.localPosition;
					Target.localPosition = origin.Value + LocalDirection * valueFloat;
				}
			}
		}

		protected override string GetValue()
		{
			return Serializator.FloatToString(ValueFloat);
		}

		protected override void SetValue(string newValue)
		{
			ValueFloat = Serializator.TryStringToFloat(newValue, out var value) ? value : DefaultValue;
		}
	}
}
