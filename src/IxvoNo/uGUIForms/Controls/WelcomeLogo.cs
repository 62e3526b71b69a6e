/*
 * A fixed, non-editable logo image whose width depends on which welcome screen is shown. The
 * public Initialize sets the sprite with no click action, then calls the private overload. That
 * overload turns off editing and the border, and sets the image container width from the matching
 * default for the screen, keeping the current height.
 */
using IxvoNo.DTS;
using IxvoNo.DTS.Localization;
using IxvoNo.uGUIForms.Attributes;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls {
    [InstantiableElement("Prefabs/Controls/WelcomeLogo")]
    public class WelcomeLogo : BaseImage {
        public enum Screens {
            Login,
            SignUpSignIn,
            SignUp
        }
        public void Initialize(Sprite sprite, Screens currentScreen) {
            // The null second argument means the logo has no click action.
            Initialize(sprite, null);
            Initialize(currentScreen);
        }
        void Initialize(Screens currentScreen) {
            SetEditable(false);
            SetBorder(false);
            // A value outside the three cases leaves the width unchanged.
            switch (currentScreen) {
                case Screens.Login:
                    imageContainer.sizeDelta = new Vector2(Data.Defaults.WelcomeLogoSizeLogin, imageContainer.sizeDelta.y);
                    break;
                case Screens.SignUpSignIn:
                    imageContainer.sizeDelta = new Vector2(Data.Defaults.WelcomeLogoSizeSignUpSignIn, imageContainer.sizeDelta.y);
                    break;
                case Screens.SignUp:
                    imageContainer.sizeDelta = new Vector2(Data.Defaults.WelcomeLogoSizeSignUp, imageContainer.sizeDelta.y);
                    break;
            }
        }
    }
}
