/*
 * A text input that holds a float clamped to minValue through maxValue and shows it with
 * displayFormat in the invariant culture. At the end of an edit it parses the text, stores the
 * clamped value and raises onEndEditAsNumeric. An override shows another number without changing
 * the stored value, until it is cleared or SetValue runs.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace IxvoNo.ExtendedComponents
{
	public class NumericInputField : InputField
	{
		[Serializable]
		public class NumericEndEditEvent : UnityEvent<float> { }

		public float minValue = float.MinValue;
		public float maxValue = float.MaxValue;
		public string displayFormat = "0.###";

		public NumericEndEditEvent onEndEditAsNumeric = new NumericEndEditEvent();

		private float value;
		private float? overridenDisplayValue;

		public float Value => value;

		protected override void Awake()
		{
			base.Awake();
			contentType = ContentType.DecimalNumber;
			// Registering after base.Awake ties every end of edit to the numeric parse.
			onEndEdit.AddListener(OnEndEditText);
		}

		public void SetValue(float newValue)
		{
			// Clamping comes first: with min 0 and max 1, SetValue(5) stores and shows 1.
			value = Mathf.Clamp(newValue, minValue, maxValue);
			overridenDisplayValue = null;
			ShowValue(value);
		}

		public void OverrideDisplayValue(float displayValue)
		{
			overridenDisplayValue = displayValue;
			ShowValue(displayValue);
		}

		public void ClearOverridenDisplayValue()
		{
			overridenDisplayValue = null;
			ShowValue(value);
		}

		private void ShowValue(float shownValue)
		{
			// SetTextWithoutNotify writes the text without raising onValueChanged.
			SetTextWithoutNotify(shownValue.ToString(displayFormat, CultureInfo.InvariantCulture));
		}

		private void OnEndEditText(string newText)
		{
			float parsed;
			// A comma is read as a decimal point, so "1,5" parses as 1.5. "1,234.5" becomes
			// "1.234.5" and fails.
			if (!float.TryParse((newText ?? string.Empty).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
			{
				// Unparsable text puts back the shown number, the override if there is one, and
				// raises no event.
				ShowValue(overridenDisplayValue ?? value);
				return;
			}

			SetValue(parsed);
			// Listeners receive the clamped value, not the raw parsed one.
			onEndEditAsNumeric.Invoke(value);
		}
	}
}
