/*
 * A plain title control that exposes its text as the main label. Initialize and ResetControl do
 * nothing, since it holds no listeners or state.
 */
using IxvoNo.DTS.Localization;
using IxvoNo.uGUIForms.Attributes;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls {
    [InstantiableElement("Prefabs/Controls/Title")]
    public class Title : Base {
        public Text title;
        protected override Text MainTextLabel => title;
        public void Initialize() {
        }
        public override void ResetControl() {
        }
    }
}
