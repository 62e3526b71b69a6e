/*
 * Keeps one of two buttons in Selected mode and reports which unit was picked. Initialize labels
 * the buttons with the gram and kilogram localization keys and selects the first. Clicks both
 * switch the selection and report the chosen key. The chosen unit can be read back as the selected
 * button's displayed text, and set by matching such text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using IxvoNo.uGUIForms;
using IxvoNo.Utility;
using IxvoNo.DTS.Localization;
using IxvoNo.uGUIForms.Overrides;
using IxvoNo.Attributes.LocalResources;

namespace IxvoNo.UI.Controls {
    [IxvoNo.Attributes.LocalResources.ResourcesPath("UI/Controls/LayoutWeightUnitSelector")]
    public class LayoutWeightUnitSelector : Base {
        /// <summary>
        /// Each button is paired with the Text whose content labels it and serves as the unit
        /// string read back and matched.
        /// </summary>
        [SerializeField] public MultimodeButton toggle1;
        [SerializeField] public Text toggle1Text;

        [SerializeField] public MultimodeButton toggle2;
        [SerializeField] public Text toggle2Text;

        /// <summary>
        /// Removes both the selection listeners and the reporting listeners that Initialize adds.
        /// </summary>
        public override void ResetControl() {
            toggle1.onClick.RemoveAllListeners();
            toggle2.onClick.RemoveAllListeners();
        }

        public static LayoutWeightUnitSelector Create(Transform parent) {
            return Create<LayoutWeightUnitSelector>(parent); 
        }

        public LayoutWeightUnitSelector Initialize(Action<LocalizationKey> onValueChanged) {
            // Selection listeners are added before the reporting listeners, so the mode has
            // already switched when the handler is called.
            toggle1.onClick.AddListener(() => {
                Select(toggle1);
            });

            toggle2.onClick.AddListener(() => {
                Select(toggle2);
            });

            if (onValueChanged != null) {
                toggle1.onClick.AddListener(() => {
                    onValueChanged(LocalizationKey.WeightUnitGram);
                });

                toggle2.onClick.AddListener(() => {
                    onValueChanged(LocalizationKey.WeightUnitKilogram);
                });
            }

            Localize(toggle1Text, LocalizationKey.WeightUnitGram);
            Localize(toggle2Text, LocalizationKey.WeightUnitKilogram);

            toggle1.SetMode(MultimodeButton.Mode.Selected);
            toggle2.SetMode(MultimodeButton.Mode.Normal);

            return this;
        }

        private void Select(MultimodeButton newSelectedToggle) {
            toggle1.SetMode(newSelectedToggle == toggle1 ? MultimodeButton.Mode.Selected : MultimodeButton.Mode.Normal);
            toggle2.SetMode(newSelectedToggle == toggle2 ? MultimodeButton.Mode.Selected : MultimodeButton.Mode.Normal);
        }

        /// <summary>
        /// Returns the localized label of the selected button, or null when neither button is
        /// Selected.
        /// </summary>
        public string GetSelectedUnitAsText() {
            if (toggle1.mode == MultimodeButton.Mode.Selected) {
                return toggle1Text.text;
            } else if (toggle2.mode == MultimodeButton.Mode.Selected) {
                return toggle2Text.text;
            }

            return null;
        }

        /// <summary>
        /// Matching ignores case under the current culture. Text that matches neither label leaves
        /// the selection unchanged, and because both checks run, a match on both labels would leave
        /// the second selected.
        /// </summary>
        public void TrySetSelectedUnit(string weightsFormat) {
            if (string.Equals(toggle1Text.text, weightsFormat, StringComparison.CurrentCultureIgnoreCase)) {
                Select(toggle1);
            } 

            if (string.Equals(toggle2Text.text, weightsFormat, StringComparison.CurrentCultureIgnoreCase)) {
                Select(toggle2);
            }
        }

    }
}
