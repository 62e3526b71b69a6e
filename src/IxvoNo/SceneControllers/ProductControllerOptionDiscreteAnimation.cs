/*
 * Moves Target in equal steps between two local positions, one step for each entry in
 * DisplayValues. Setting StepIndex clamps it to 0..MaxValue and places the target at the index
 * divided by MaxValue along the way. The saved text is the index as an integer, with DefaultIndex
 * when it does not parse.
 */
using IxvoNo.DTS;
using IxvoNo.DTS.Localization;
using IxvoNo.uGUIForms.Controls;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
	/// <summary>
	/// a part moved through fixed steps between two poses; each step shows its own display value
	/// </summary>
	public class ProductControllerOptionDiscreteAnimation : ProductControllerOptionBase
	{
		public LocalizationKeyKeeper NameKey;
		public SliderControl.SliderControlModes SliderMode = SliderControl.SliderControlModes.Numbers;
		public int DefaultIndex;
		public float[] DisplayValues = new float[0];
		public Transform Target;
		public Vector3 StartLocalPosition;
		public Vector3 EndLocalPosition;

		private int stepIndex;

		public int MaxValue => Mathf.Max(0, DisplayValues.Length - 1);

		public int StepIndex
		{
			get { return stepIndex; }
			set
			{
				stepIndex = Mathf.Clamp(value, 0, MaxValue);
				if (Target)
					Target.localPosition = Vector3.Lerp(StartLocalPosition, EndLocalPosition, MaxValue > 0 ? (float)stepIndex / MaxValue : 0f);
			}
		}

		public float GetDisplayValueForCurrentIndex()
		{
			// With no display values the index itself is shown, and it can then only be 0 because
			// MaxValue is 0.
			return DisplayValues.Length > 0 ? DisplayValues[stepIndex] : stepIndex;
		}

		protected override string GetValue()
		{
			return StepIndex.ToString();
		}

		protected override void SetValue(string newValue)
		{
			StepIndex = int.TryParse(newValue, out var value) ? value : DefaultIndex;
		}
	}
}
