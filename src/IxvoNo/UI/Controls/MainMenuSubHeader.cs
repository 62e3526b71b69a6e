/*
 * Sub-header whose only Text is filled from a localization key by Initialize. Create builds it
 * from its prefab, and with no listeners to remove, ResetControl does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using IxvoNo.Utility;
using IxvoNo.DTS.Localization;
using IxvoNo.Attributes.LocalResources;

namespace IxvoNo.UI.Controls {
    
    [IxvoNo.Attributes.LocalResources.ResourcesPath("UI/Controls/MainMenuSubHeader")]
    public class MainMenuSubHeader : Base {
        [SerializeField] private Text headerText;

        public override void ResetControl() {
        }

        public static MainMenuSubHeader Create(Transform parent) {
            return Create<MainMenuSubHeader>(parent);
        }

        public MainMenuSubHeader Initialize(LocalizationKey headerTextKey) {
            Localize(headerText, headerTextKey);

            return this;
        }
    }
}
