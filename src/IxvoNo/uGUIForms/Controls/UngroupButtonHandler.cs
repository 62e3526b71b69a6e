/*
 * Wraps a single ungroup button. Init attaches the given action to its click event, and
 * ResetControl removes every listener so a later Init does not stack handlers. It has no main text
 * label.
 */
using System;
using IxvoNo.uGUIForms.Attributes;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls {
    [InstantiableElement("Prefabs/Controls/Ungroup Button Handler")]
    public class UngroupButtonHandler : Base {

        [SerializeField]
        public Button UngroupButton;

        protected override Text MainTextLabel => null;

        public void Init(Action onUngroupButton) {
            UngroupButton.onClick.AddListener(()=> onUngroupButton());
        }

        public override void ResetControl() {
            UngroupButton.onClick.RemoveAllListeners();
        }
    }
}
