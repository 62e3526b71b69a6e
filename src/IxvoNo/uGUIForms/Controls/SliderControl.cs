/*
 * Pairs a slider with a numeric input for one value, showing it in display units while the caller
 * works in base units. The public Init chooses a unit length and symbol from the mode. The private
 * Init divides the limits, default and step by that length. A shared applyValue clamps and snaps
 * every input, updates both widgets without re-triggering itself, and reports the value converted
 * back to base units.
 */
using System;
using IxvoNo.Common;
using IxvoNo.ExtendedComponents;
using IxvoNo.DTS.Localization;
using BelnoMex.Common;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls
{
	public class SliderControl : Base
	{
		public enum SliderControlModes
		{
			Degrees,
			Percents,
			Units,
			Numbers
		}
		public Text title;

		public NumericInputField valueInput;

		public Text unitSymbol;

		public Slider slider;

		protected override Text MainTextLabel => title;

		public void Init(float defaultValue, SliderControlModes sliderMode, Guid currentMeasurementUnitId, Action<float> onValueChanged, float minValue = 0f, float maxValue = 1f, float stepValue = 0.001f)
		{
			switch (sliderMode)
			{
			case SliderControlModes.Units:
			{
				// Only Units mode reads currentMeasurementUnitId, taking length and symbol from
				// the unit it identifies.
				MeasurementUnits measurementUnit = MeasurementUnitsExtensions.FromGuid(currentMeasurementUnitId);
				Init(defaultValue, sliderMode, onValueChanged, minValue, maxValue, stepValue, measurementUnit.GetUnitLength(), measurementUnit.GetSymbol());
				break;
			}
			case SliderControlModes.Percents:
				Init(defaultValue, sliderMode, onValueChanged, minValue, maxValue, stepValue, 0.01f, "%");
				break;
			case SliderControlModes.Degrees:
				Init(defaultValue, sliderMode, onValueChanged, minValue, maxValue, stepValue, 1f, "°");
				break;
			default:
				Init(defaultValue, sliderMode, onValueChanged, minValue, maxValue, stepValue, 1f, string.Empty);
				break;
			}
		}

		private void Init(float defaultValue, SliderControlModes sliderMode, Action<float> onValueChanged, float minValue, float maxValue, float stepValue, float currentMeasurementUnitLength, string currentMeasurementUnitSymbol)
		{
			// Example: Percents uses a length of 0.01, so a base range 0..1 with step 0.001 shows
			// as 0..100 with step 0.1. A typed 42.37 snaps to 42.4 and is reported as about 0.424.
			minValue /= currentMeasurementUnitLength;
			maxValue /= currentMeasurementUnitLength;
			defaultValue /= currentMeasurementUnitLength;
			stepValue /= currentMeasurementUnitLength;
			UnityAction<float> applyValue = null;
			applyValue = delegate(float value)
			{
				value = Mathf.Clamp(value, minValue, maxValue);
				value = Mathf.Round(value / stepValue) * stepValue;
				// Each widget's listener is detached while its value is set, so updating one
				// widget does not re-enter applyValue through that widget's event.
				valueInput.onEndEditAsNumeric.RemoveListener(applyValue);
				valueInput.SetValue(value);
				valueInput.onEndEditAsNumeric.AddListener(applyValue);
				slider.onValueChanged.RemoveListener(applyValue);
				slider.value = value;
				slider.onValueChanged.AddListener(applyValue);
				onValueChanged(value * currentMeasurementUnitLength);
			};
			slider.maxValue = maxValue;
			slider.minValue = minValue;
			slider.value = defaultValue;
			slider.onValueChanged.AddListener(applyValue);
			valueInput.minValue = minValue;
			valueInput.maxValue = maxValue;
			valueInput.SetValue(defaultValue);
			valueInput.onEndEditAsNumeric.AddListener(applyValue);
			unitSymbol.text = currentMeasurementUnitSymbol;
		}

		public void OverrideDisplayValue(float displayValue)
		{
			valueInput.OverrideDisplayValue(displayValue);
		}

		public override void ResetControl()
		{
			slider.onValueChanged.RemoveAllListeners();
			valueInput.onEndEditAsNumeric.RemoveAllListeners();
			// Also drops any display override set through OverrideDisplayValue.
			valueInput.ClearOverridenDisplayValue();
		}
	}
}
