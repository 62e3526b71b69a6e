/*
 * Shows a user's avatar with an optional name strip and a hidden cog. Initialize sets up the base
 * image without a sprite, applies user data when given, hides the cog and sizes the element
 * smaller on sign-up forms. UpdateUserData loads the avatar asynchronously, falling back to the
 * generic avatar on failure, and lays out the name.
 */
using UnityEngine;
using IxvoNo.DTS;
using IxvoNo.DTS.Localization;
using IxvoNo.uGUIForms.Attributes;
using System;
using UnityEngine.UI;


namespace IxvoNo.uGUIForms.Controls {
    [InstantiableElement("Prefabs/Controls/User")]
    public class User : BaseImage {

        public RectTransform rectContainer;
        public Text nameText;
        public GameObject cog;
        public LayoutElement layoutElement;

        public void Initialize(UserInfo? userData, bool isSignUpForm, Action onClick = null) {
            Initialize(sprite: null, onClick: onClick);
            SetLabel(LocalizationKey.Default);

            if (userData.HasValue)
                UpdateUserData(userData.Value);
            cog.SetActive(false);
            // Minimum size is 200 by 200 on sign-up forms and 260 by 260 elsewhere.
            layoutElement.minHeight = isSignUpForm ? 200f : 260f;
            layoutElement.minWidth = isSignUpForm ? 200f : 260f;
        }

        public void SetCogActive(bool value) {
            cog.SetActive(value);
        }

        public void UpdateUserData(UserInfo userData) {
            // Both callbacks check that the component still exists before touching the image.
            Root.Root.Data.Images.Get(userData.avatarId).Done(img => { if(this) SetImage(img.texture); }).Fail(() => { if(this) SetImage(Root.Root.GlobalConfig.genericUserAvatar);});
            // With no display name, the name text is hidden and the container fills the whole
            // rect. Otherwise its bottom edge is raised by the name text's height, for example 40
            // units for a text 40 high.
            if (string.IsNullOrEmpty(userData.displayName)) {
                nameText.gameObject.SetActive(false);
                rectContainer.offsetMin = Vector2.zero;
                rectContainer.offsetMax = Vector2.zero;
            } else {
                nameText.gameObject.SetActive(true);
                nameText.text = userData.displayName;
                rectContainer.offsetMin = new Vector2(0, nameText.rectTransform.sizeDelta.y);
                rectContainer.offsetMax = Vector2.zero;
            }
        }
    }
}
