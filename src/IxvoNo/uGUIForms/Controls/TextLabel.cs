/*
 * A text label that can act as a button through a hidden button over it. Initialize adds the click
 * handler only when one is given and disables the button otherwise. ResetControl removes the
 * handler.
 */
using System;
using IxvoNo.DTS.Localization;
using IxvoNo.uGUIForms.Attributes;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls {
    [InstantiableElement("Prefabs/Controls/TextLabel")]
    public class TextLabel : Base {
        public Text LabelText;
        public Button LabelHiddenButton;
        protected override Text MainTextLabel => LabelText;
        public void Initialize(Action onButtonClick) {
            if(onButtonClick != null)
                LabelHiddenButton.onClick.AddListener(()=> onButtonClick());
            // Disabling the button component when there is no handler keeps the label from
            // reacting to clicks.
            LabelHiddenButton.enabled = onButtonClick != null;
        }
        public override void ResetControl() {
            LabelHiddenButton.onClick.RemoveAllListeners();
        }
    }
}
