/*
 * Gives UI components shared helpers that fill a UI Text control. The text comes either from a
 * localization key (plain or inside a LocalizationKeyKeeper) or from custom text with optional
 * format arguments, and each call is passed on to the localization object fetched from Core_old.
 */
using IxvoNo.DTS.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.UI.Common {

    public abstract class Base : BelnoMex.UI.Base {

        protected void Localize(Text textControl, LocalizationKey textKey, params object[] args) {
            Core_old.GetLocalization().Localize(textControl, textKey, args);
        }

        protected void Localize(Text textControl, LocalizationKeyKeeper textKey, params object[] args) {
            Core_old.GetLocalization().Localize(textControl, textKey, args);
        }

        protected void SetCustomText(Text textControl, string text, params object[] args) {
            Core_old.GetLocalization().SetCustomText(textControl, text, args);
        }

        protected void SetCustomText(Text textControl, string text) {
            Core_old.GetLocalization().SetCustomText(textControl, text);
        }
    }
}
