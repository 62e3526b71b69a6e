/*
 * A button with a separate localized title. Initialize adds the click callback, which ResetControl
 * removes. SetTitle localizes the title, and SetWarning switches the title between italic warning
 * colour and normal style and colour. The base class's main label is the button's own label, not
 * the title.
 */
using System;
using IxvoNo.DTS.Localization;
using IxvoNo.uGUIForms.Attributes;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls {
    [InstantiableElement("Prefabs/Controls/TitledButton")]
    public class TitledButton : Base {
        public Text title;
        public Text buttonLabel;
        public Button button;
        public Color normalColor;
        public Color warningColor;
        protected override Text MainTextLabel => buttonLabel;

        public void Initialize(Action onClick) {
            button.onClick.AddListener(() => { onClick(); });
        }

        public void SetTitle(LocalizationKey titleKey) {
            Localize(title, titleKey);
        }

        public void SetWarning(bool state) {
            title.fontStyle = state ? FontStyle.Italic : FontStyle.Normal;
            title.color = state ? warningColor : normalColor;
        }

        public override void ResetControl() {
            button.onClick.RemoveAllListeners();
        }
    }
}
