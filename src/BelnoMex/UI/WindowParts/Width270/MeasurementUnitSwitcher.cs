/*
 * Lets the user pick meters or feet with two buttons; the button of the unit in use is made
 * non-interactable, so only the other unit can be pressed. Show writes each unit's symbol on its
 * button and refreshes that state.
 */
using System;
using BelnoMex.Common;
using BelnoMex.UI.Interfaces;
using IxvoNo.DTS.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace BelnoMex.UI.WindowParts.Width270
{
    public class MeasurementUnitSwitcher : IxvoNo.UI.Common.Base, IUXManipulator<MeasurementUnits>
    {
        public Text title;
        public Button metersButton;
        public Text metersLabel;
        public Button feetButton;
        public Text feetLabel;

        public event Action<IUXManipulator<MeasurementUnits>> OnManipulatorRelease;
        public event ValueChanged<MeasurementUnits> OnValueChange;

        /// <summary>
        /// Starts at meters until SetValue is called.
        /// </summary>
        private MeasurementUnits value = MeasurementUnits.Meters;

        private void Awake()
        {
            metersButton.onClick.AddListener(() => Select(MeasurementUnits.Meters));
            feetButton.onClick.AddListener(() => Select(MeasurementUnits.Feet));
        }

        public void Show()
        {
            gameObject.SetActive(true);
            SetCustomText(metersLabel, MeasurementUnits.Meters.GetSymbol());
            SetCustomText(feetLabel, MeasurementUnits.Feet.GetSymbol());
            UpdateState();
        }

        public void SetManipulatorName(LocalizationKey textKey)
        {
            Localize(title, textKey);
        }

        public void SetValueName(string valueName)
        {
        }

        public void SetValue(MeasurementUnits value)
        {
            // Sets the unit without raising OnValueChange, so a unit set from code does not come
            // back as a user change.
            this.value = value;
            UpdateState();
        }

        private void Select(MeasurementUnits newValue)
        {
            // Pressing the unit already chosen raises nothing.
            if (newValue == value)
                return;
            SetValue(newValue);
            OnValueChange?.Invoke(newValue, true);
        }

        private void UpdateState()
        {
            // Exactly one of the two buttons is interactable at any time.
            metersButton.interactable = value != MeasurementUnits.Meters;
            feetButton.interactable = value != MeasurementUnits.Feet;
        }

        private void OnDestroy()
        {
            OnManipulatorRelease?.Invoke(this);
        }
    }
}
