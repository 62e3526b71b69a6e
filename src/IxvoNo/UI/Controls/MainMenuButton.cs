/*
 * Menu entry built on a Toggle. Create picks one of three prefab variants by indent level.
 * Initialize sets the icon, localized label and starting toggle state, then calls the click action
 * on each later toggle change.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using IxvoNo.Utility;
using IxvoNo.DTS.Localization;
using IxvoNo.Attributes.LocalResources;

namespace IxvoNo.UI.Controls {

    public abstract class MainMenuButton : Base {
        [SerializeField] private Toggle toggle;
        /// <summary>
        /// Table from icon type to sprite, set in the inspector; SetIcon takes the first entry with
        /// a matching type.
        /// </summary>
        [SerializeField] private IconLink[] icons;
        [SerializeField] private Image iconPlaceholder;
        [SerializeField] private Text buttonText;

        [Serializable]
        private class IconLink {
            [SerializeField] public IconTypes iconType;
            [SerializeField] public Sprite icon;
        }

        public enum IconTypes : byte {
            Document = 10,
            Documents = 20,
            Team = 30,
            Teams = 40,
            Accounts = 50,
            Settings = 60,
            Language = 70,
            Screenshot = 80,
        }
        
        public override void ResetControl() {
            toggle.onValueChanged.RemoveAllListeners();
        }

        private void SetIcon(IconTypes iconType) {
            var icon = Array.Find(icons, x => x.iconType == iconType);

            // An icon type with no entry clears the sprite instead of keeping the previous one.
            iconPlaceholder.sprite = icon == null ? null : icon.icon;
        }

        /// <summary>
        /// Levels 1 and 2 have their own prefabs. Any other value, such as 0, 3 or -1, gets the
        /// indent-0 prefab.
        /// </summary>
        public static MainMenuButton Create(Transform parent, int indentLevel) {
            if (indentLevel == 1) {
                return Create<MainMenuButtonIndent1>(parent);
            } else if (indentLevel == 2) {
                return Create<MainMenuButtonIndent2>(parent);
            }

            return Create<MainMenuButtonIndent0>(parent);
        }

        public MainMenuButton Initialize(LocalizationKey buttonTextKey, IconTypes iconType, bool selected, Action onClickAction) {
            SetIcon(iconType);
            
            Localize(buttonText, buttonTextKey);

            // isOn is set before the listener is added, so the starting state does not trigger the
            // action.
            toggle.isOn = selected;
            toggle.onValueChanged.AddListener(newVal => {
                // The new value is ignored: the action runs on every change, whether the toggle
                // turns on or off.
                onClickAction();
            });

            return this;
        }

        public void SetLabel(string labelText) {
            SetCustomText(buttonText, labelText);
        }
    }
}
