/*
 * Wraps a MultimodeInput as a free-text field with a localized placeholder. It strips end-of-line
 * characters from typed or read-back text and forwards each change to a caller's handler.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using IxvoNo.DTS.Localization;
using IxvoNo.uGUIForms.Overrides;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Common.Extensions;

namespace IxvoNo.UI.Controls {

    [IxvoNo.Attributes.LocalResources.ResourcesPath("UI/Controls/LayoutCurrencyUnitSelector")]
    public class LayoutCurrencyUnitSelector : Base {
        [SerializeField] private MultimodeInput input;

        /// <summary>
        /// Clears both listener lists so that a later Initialize does not stack new handlers on top
        /// of old ones.
        /// </summary>
        public override void ResetControl() {
            input.onValueChanged.RemoveAllListeners();
            input.onEndEdit.RemoveAllListeners();
        }

        public static LayoutCurrencyUnitSelector Create(Transform parent) {
            return Create<LayoutCurrencyUnitSelector>(parent);
        }

        public LayoutCurrencyUnitSelector Initialize(string defaultValue, Action<string> onValueChanged) {
            Core_old.GetLocalization().Localize((Text)input.placeholder, LocalizationKey.Amount);

            // A null default is turned into an empty string.
            input.text = string.IsNullOrEmpty(defaultValue) ? string.Empty : defaultValue;
            input.contentType = InputField.ContentType.Standard;
            input.keyboardType = TouchScreenKeyboardType.Default;

            if (onValueChanged != null) {
                // The listener writes the cleaned text back into the field before calling the
                // handler, so the handler receives input.text rather than the raw new value.
                input.onValueChanged.AddListener(newValue => {
                    input.text = newValue.ClearEOL();

                    if (onValueChanged != null) {
                        onValueChanged(input.text);
                    }
                });
            }

            return this;
        }

        /// <summary>
        /// Reading also strips end-of-line characters, so text set through SetEnteredText comes
        /// back cleaned.
        /// </summary>
        public string GetEnteredText() {
            return input.text.ClearEOL();
        }

        public void SetEnteredText(string text) {
            input.text = text;
        }
    }
}
