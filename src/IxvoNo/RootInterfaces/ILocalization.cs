/*
 * Extends the legacy localization interface with asynchronous language switching and text lookup
 * by key or key keeper, either returned as a string or written into a UI Text, with optional
 * format arguments.
 */
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Localization;
using IxvoNo.Interfaces.Legacy;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.RootInterfaces
{
    public interface ILocalization : IxvoNo.Interfaces.Legacy.ILocalization
    {
        IPromise TrySetLanguage(Language newLanguage, bool userCommand);
        Language GetCurrentLanguage();

        void Localize(Text textControl, LocalizationKey textKey, params object[] args);
        void Localize(Text textControl, LocalizationKeyKeeper textKey, params object[] args);
		/// <summary>
		/// SetCustomText puts given text into the control instead of a localized one, optionally
		/// formatted with arguments.
		/// </summary>
		void SetCustomText(Text textControl, string text, params object[] args);
		void SetCustomText(Text textControl, string text);
		string Localize(LocalizationKeyKeeper textKey, params object[] args);
        string Localize(LocalizationKey textKey, params object[] args);
    }   
}
