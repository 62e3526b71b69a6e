/*
 * Header control whose single Text is filled from a localization key by Initialize. It registers
 * no listeners, so ResetControl has nothing to undo.
 */
using UnityEngine;
using UnityEngine.UI;
using IxvoNo.uGUIForms;
using IxvoNo.Utility;
using IxvoNo.uGUIForms.Overrides;
using IxvoNo.DTS.Localization;
using IxvoNo.Attributes.LocalResources;

namespace IxvoNo.UI.Controls {
    [IxvoNo.Attributes.LocalResources.ResourcesPath("UI/Controls/LayoutTitleCentered")]
    public class LayoutTitleCentered : Base {
        [SerializeField] private Text headerText;

        public override void ResetControl() {
        }

        public static LayoutTitleCentered Create(Transform parent) {
            return Create<LayoutTitleCentered>(parent);
        }

        /// <summary>
        /// Returns itself so the call can be chained after Create.
        /// </summary>
        public LayoutTitleCentered Initialize(LocalizationKey headerTextKey) {
            Localize(headerText, headerTextKey);

            return this;
        }

    }
}
