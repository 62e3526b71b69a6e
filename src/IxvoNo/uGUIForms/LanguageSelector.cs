/*
 * Fetches the project's localizations from the server and, once they arrive, fills the option list
 * with one entry per language, preselecting the current language. The returned promise resolves
 * only after that reply is handled. A picked entry is mapped back to its Language and passed to
 * onLanguageChanged.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Localization;
using IxvoNo.Localization;
using IxvoNo.Utility;

namespace IxvoNo.uGUIForms
{
    public class LanguageSelector : OptionSelector
    {
        public IPromise Initialize(Action<Language> onLanguageChanged, Action<ButtonProcessResultCallbacks> onCancel)
        {
            var promise = new Deferred();
            ProjectLocalization.GetFromServer().Done(projLocalization =>
            {
                // Each language becomes a key through ToString(), and the dictionary maps that key
                // back to the Language; a language listed twice would make Add throw.
                LocalizationKeyKeeper[] keys = new LocalizationKeyKeeper[projLocalization.Localizations.Length];
                var languagesMapping = new Dictionary<string, Language>();
                for (int i = 0; i < projLocalization.Localizations.Length; i++)
                {
                    var lang = projLocalization.Localizations[i].Language;
                    var key = lang.ToString();
                    keys[i] = new LocalizationKeyKeeper(key);
                    languagesMapping.Add(key, lang);
                }
                var curLang = Core_old.GetLocalization().GetCurrentLanguage();
                var curSelectedLanguageKeyKeeper = new LocalizationKeyKeeper(curLang.ToString());
                Initialize(keys, null, curSelectedLanguageKeyKeeper, (pickedLanguage) =>
                {
                    if(!languagesMapping.ContainsKey(pickedLanguage.GetLocalizationKey()))
                        return;

                    onLanguageChanged(languagesMapping[pickedLanguage.GetLocalizationKey()]);
                }, onCancel);

                promise.Resolve();
            });

            return promise;
        }
    }
}
