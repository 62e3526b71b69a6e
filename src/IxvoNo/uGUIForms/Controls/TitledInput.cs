/*
 * A titled text input that strips leading and trailing line breaks from the text and reports the
 * result to optional callbacks, on each change and on end of edit. Initialize clears the
 * placeholder text, sets the starting text, content type and keyboard type, and adds the
 * listeners. ResetControl removes the listeners and clears the warning state. SetWarning applies
 * that state to the title and to the input's own mode.
 */
using System;
using IxvoNo.DTS.Localization;
using IxvoNo.uGUIForms.Attributes;
using IxvoNo.uGUIForms.Overrides;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls {
    [InstantiableElement("Prefabs/Controls/TitledInput")]
    public class TitledInput : Base {
        public Text title;
        public MultimodeInput input;
        public Color normalColor;
        public Color warningColor;
        protected override Text MainTextLabel => title;
        public void Initialize(Action<string> onSubmit, Action<string> onValueChanged = null, string defaultValue = null, InputField.ContentType contentType = InputField.ContentType.Standard, TouchScreenKeyboardType keyboardType=TouchScreenKeyboardType.Default) {
            ((Text)input.placeholder).text = null;
            input.text = string.IsNullOrEmpty(defaultValue) ? string.Empty : defaultValue;
            input.contentType = contentType;
            input.keyboardType = keyboardType;
            input.onValueChanged.AddListener(newValue => {
                // The text is rewritten in trimmed form, and the callbacks receive the trimmed
                // text rather than the raw newValue.
                input.text = clearEOL(newValue);
                if (onValueChanged != null)
                    onValueChanged(input.text);
            });
            input.onEndEdit.AddListener(newValue => {
                input.text = clearEOL(newValue);
                if (onSubmit != null)
                    onSubmit(input.text);
            });
        }

        public override void ResetControl() {
            input.onValueChanged.RemoveAllListeners();
            input.onEndEdit.RemoveAllListeners();
            // Resetting the warning means a reused control starts in normal style.
            SetWarning(false);
        }

        /// <summary>
        /// Trims only line breaks at the ends, so "a\nb\r\n" becomes "a\nb".
        /// </summary>
        string clearEOL(string newValue) {
            return newValue.Trim('\n', '\r');
        }
        
        public void SetTitle(LocalizationKey text) {
            Localize(title, text);
        }

        public void SetWarning(bool state) {
            title.fontStyle = state ? FontStyle.Italic : FontStyle.Normal;
            title.color = state ? warningColor : normalColor;
            input.SetMode(state ? MultimodeInput.Mode.Warning : MultimodeInput.Mode.Normal);
        }
    }
}
