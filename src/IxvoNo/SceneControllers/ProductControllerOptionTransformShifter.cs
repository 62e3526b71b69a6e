/*
 * Shifts Target along LocalDirection by ValueNumeric, clamped to MinValue..MaxValue, measured from
 * the local position the target had when the value was first set. The text form goes through
 * Serializator, with DefaultValue when parsing fails.
 */
using IxvoNo.DTS;
using IxvoNo.DTS.Localization;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
	/// <summary>
	/// shifts a part along a local direction by a length between MinValue and MaxValue
	/// </summary>
	public class ProductControllerOptionTransformShifter : ProductControllerOptionBase
	{
		public LocalizationKeyKeeper NameKey;
		public float DefaultValue;
		public float MinValue;
		public float MaxValue = 1;
		public Transform Target;
		public Vector3 LocalDirection = Vector3.up;

		private float valueNumeric;
		/// <summary>
		/// Taken on the first set with a live Target and then kept, so repeated sets do not add up:
		/// setting 0.5 twice leaves the target 0.5 direction lengths from that start, not 1.
		/// </summary>
		private Vector3? origin;

		public float ValueNumeric
		{
			get { return valueNumeric; }
			set
			{
				valueNumeric = Mathf.Clamp(value, MinValue, MaxValue);
				if (Target)
				{
					if (origin == null)
						origin = Target.localPosition;
					Target.localPosition = origin.Value + LocalDirection * valueNumeric;
				}
			}
		}

		protected override string GetValue()
		{
			return Serializator.FloatToString(ValueNumeric);
		}

		protected override void SetValue(string newValue)
		{
			ValueNumeric = Serializator.TryStringToFloat(newValue, out var value) ? value : DefaultValue;
		}
	}
}
