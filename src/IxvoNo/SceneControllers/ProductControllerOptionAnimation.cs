/*
 * Poses a part by one stored value. Setting ValueNormalized clamps it to 0..1 and places Target by
 * interpolating both local position and Euler angles between the start and end poses. The value
 * travels as text through Serializator, and text that fails to parse gives DefaultValue, which is
 * clamped the same way.
 */
using IxvoNo.DTS;
using IxvoNo.DTS.Localization;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
	/// <summary>
	/// a part moved between two poses (start and end) by a normalized value 0..1
	/// </summary>
	public class ProductControllerOptionAnimation : ProductControllerOptionBase
	{
		public LocalizationKeyKeeper NameKey;
		public float DefaultValue;
		public Transform Target;
		public Vector3 StartLocalPosition;
		public Vector3 EndLocalPosition;
		public Vector3 StartLocalEuler;
		public Vector3 EndLocalEuler;

		private float valueNormalized;

		public float ValueNormalized
		{
			get { return valueNormalized; }
			set
			{
				valueNormalized = Mathf.Clamp01(value);
				if (Target)
				{
					Target.localPosition = Vector3.Lerp(StartLocalPosition, EndLocalPosition, valueNormalized);
					// The Euler angles are interpolated before the rotation is built, so going
					// from 0 to 350 degrees passes 175 at 0.5 rather than taking the short
					// 10-degree turn.
					Target.localRotation = Quaternion.Euler(Vector3.Lerp(StartLocalEuler, EndLocalEuler, valueNormalized));
				}
			}
		}

		protected override string GetValue()
		{
			return Serializator.FloatToString(ValueNormalized);
		}

		protected override void SetValue(string newValue)
		{
			ValueNormalized = Serializator.TryStringToFloat(newValue, out var value) ? value : DefaultValue;
		}
	}
}
