/*
 * Wraps a UI slider with a title and a value label showing the number followed by a unit name.
 * User moves are snapped to the step given in SetRange and reported through OnValueChange, while
 * SetValue changes the slider silently.
 */
using System;
using BelnoMex.UI.Interfaces;
using IxvoNo.DTS.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BelnoMex.UI.WindowParts.Width270
{
    public class Slider : IxvoNo.UI.Common.Base, IUXManipulatorRanged<float>
    {
        public Text title;
        public Text valueText;
        public UnityEngine.UI.Slider slider;

        public event Action<IUXManipulator<float>> OnManipulatorRelease;
        public event ValueChanged<float> OnValueChange;

        private string valueName = string.Empty;
        private float valueChangeStep;

        private void Awake()
        {
            slider.onValueChanged.AddListener(OnSliderValueChanged);
        }

        public void Show()
        {
            gameObject.SetActive(true);
            UpdateValueText();
        }

        public void SetManipulatorName(LocalizationKey textKey)
        {
            Localize(title, textKey);
        }

        public void SetValueName(string valueName)
        {
            this.valueName = valueName ?? string.Empty;
            UpdateValueText();
        }

        public void SetValue(float value)
        {
            // Without notify, setting the value does not run OnSliderValueChanged, so
            // OnValueChange is not raised.
            slider.SetValueWithoutNotify(value);
            UpdateValueText();
        }

        public void SetRange(float minValue, float maxValue, float valueChangeStep)
        {
            slider.minValue = minValue;
            slider.maxValue = maxValue;
            this.valueChangeStep = valueChangeStep;
        }

        private void OnSliderValueChanged(float value)
        {
            if (valueChangeStep > 0)
            {
                // Snaps to the nearest step: a step of 0.25 and a value of 0.6 give 2.4 steps,
                // rounded to 2, so 0.5. A step of 0 or less turns snapping off.
                value = Mathf.Round(value / valueChangeStep) * valueChangeStep;
                slider.SetValueWithoutNotify(value);
            }
            UpdateValueText();
            OnValueChange?.Invoke(slider.value, true);
        }

        private void UpdateValueText()
        {
            // Shows up to two decimals without trailing zeros: 1.5 with unit name "m" reads
            // "1.5m", and 2 reads "2m".
            if (valueText != null)
                SetCustomText(valueText, slider.value.ToString("0.##") + valueName);
        }

        private void OnDestroy()
        {
            OnManipulatorRelease?.Invoke(this);
        }
    }
}
