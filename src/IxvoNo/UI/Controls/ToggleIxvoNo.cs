/*
 * On/off control drawn by an Animator and driven by a Button. A click flips the stored value, sets
 * the animator's Toggled flag with the Normal trigger and reports the new value. Setup and reset
 * set the flag with the NormalImmediately trigger instead. Three factory methods build the prefab
 * variants.
 */
using UnityEngine;
using UnityEngine.UI;
using IxvoNo.Utility;
using IxvoNo.DTS.Localization;
using System;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.uGUIForms;

namespace IxvoNo.UI.Controls {
    
    public abstract class ToggleIxvoNo : Base {
        [SerializeField] private Button toggle;
        [SerializeField] private Text toggleText;
        [SerializeField] private Animator toggleAnimator;

        /// <summary>
        /// The value the control reports; the click handler flips it before the animator and the
        /// callback see it.
        /// </summary>
        private bool currentValue;

        public static ToggleIxvoNo CreateFloat(Transform parent, Anchor anchor) {
            return Create<ToggleIxvoNoFloat>(parent, anchor);
        }

        public static ToggleIxvoNo CreateVerticalLayoutGreenBackground(Transform parent) {
            return Create<ToggleIxvoNoVerticalLayoutGreenBackground>(parent);
        }

        public static ToggleIxvoNo CreateVerticalLayoutNoBackground(Transform parent) {
            return Create<ToggleIxvoNoVerticalLayoutNoBackground>(parent);
        }

        /// <summary>
        /// Both public overloads differ only in key type: they set the value and wire the click
        /// first, then localize the label.
        /// </summary>
        public ToggleIxvoNo Initialize(LocalizationKey toggleTextKey, bool _currentValue = false, Action<bool> onValueChanged = null) {
            Initialize(_currentValue, onValueChanged);
            
            Localize(toggleText, toggleTextKey);

            return this;
        }
        public ToggleIxvoNo Initialize(LocalizationKeyKeeper toggleTextKey, bool _currentValue, Action<bool> onValueChanged) {
            Initialize(_currentValue, onValueChanged);

            Localize(toggleText, toggleTextKey);

            return this;
        }

        private void Initialize(bool _currentValue, Action<bool> onValueChanged) {
            currentValue = _currentValue;
            // Uses the immediate trigger so the starting state does not play the click transition.
            SetValueImmediately(currentValue);

            toggle.onClick.AddListener(() => {
                currentValue = !currentValue;
                SetValue(currentValue);

                if (onValueChanged != null) {
                    onValueChanged(currentValue);
                }
            });
        }

        private void SetValueImmediately(bool value) {
            toggleAnimator.SetTrigger("NormalImmediately");
            toggleAnimator.SetBool("Toggled", value);
        }

        private void SetValue(bool value) {
            toggleAnimator.SetTrigger("Normal");
            toggleAnimator.SetBool("Toggled", value);
        }

        public bool GetCurrentValue() {
            return currentValue;
        }

        /// <summary>
        /// Removes the click listener and shows the off state, but currentValue keeps its old value
        /// until the next Initialize.
        /// </summary>
        public override void ResetControl() {
            toggle.onClick.RemoveAllListeners();
            SetValueImmediately(false);
        }

    }
}
