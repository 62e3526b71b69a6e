/*
 * Loads the translation dictionary for the chosen language and keeps a list of Text controls, so
 * all of them are re-rendered whenever a load attempt ends. A load starts in Start, on every
 * connect or reconnect, and when a user appears, in which case it uses that user's stored
 * language. TrySetLanguage fetches the project's localization settings, picks one entry and merges
 * its packs and custom texts through GetConsolidatedDictionary. Only after that does it swap in
 * the new language and data. A missing key shows as a visible #key# placeholder, and the $username
 * and $address tokens are filled from the current user's profile.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Promises;
using IxvoNo.Data;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.Interfaces;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace IxvoNo.Localization
{
    public class Localization : MonoBehaviour, RootInterfaces.ILocalization, Interfaces.Legacy.ILocalization
    {
        /// <summary>
        /// Undefined means no dictionary has been applied yet, and TrySetLanguage treats it as no
        /// requested language.
        /// </summary>
        private Language currentLanguage = Language.Undefined;
        /// <summary>
        /// Maps localization keys to format strings. It can become null after a failed first load,
        /// and Localize then creates a new dictionary.
        /// </summary>
        private Dictionary<string, string> currentLocalizationData = new Dictionary<string, string>();

        /// <summary>
        /// Text controls localized through this class; UpdateAllTargets re-renders them after each
        /// load attempt.
        /// </summary>
        private readonly List<LocalizationTarget> localizationTargets = new List<LocalizationTarget>();

        private IServerConnector serverConnector;
        private IProfile profile;

        /// <summary>
        /// Filled when a user appears and substituted for $username and $address; null until then.
        /// </summary>
        private string userDisplayName;
        private string userEMail;

        private void Awake()
        {
            serverConnector = Root.Root.ServerConnector;
            serverConnector.State.OnValueChanged += ConnectionState_OnValueChanged;
            // Runs the handler once with the current state, so a connector that is already
            // connected also starts a load.
            ConnectionState_OnValueChanged(serverConnector.State.Value);

            profile = Root.Root.Profile;
            profile.UserExists.OnValueChanged += UserExists_OnValueChanged;
        }

        private void Start()
        {
            // Starts a load with the current language, which is Undefined at startup, so the
            // system language or the first usable entry is chosen.
            TrySetLanguage(currentLanguage, false);
        }

        private void ConnectionState_OnValueChanged(ConnectionState state)
        {
            if (state == ConnectionState.Connected || state == ConnectionState.Reconnected )
                TrySetLanguage(currentLanguage, false);
        }

        private void OnDestroy()
        {
            serverConnector.State.OnValueChanged -= ConnectionState_OnValueChanged;
            profile.UserExists.OnValueChanged -= UserExists_OnValueChanged;
        }

        private void UserExists_OnValueChanged(bool exists)
        {
            // Only the appearance of a user matters; losing one keeps the current language.
            if (exists == false)
                return;

            var userInfo = Root.Root.Profile.CurrentUserInfo.Value;
            // Applies the language saved for the user, and stores the name and email used for the
            // $username and $address tokens.
            TrySetLanguage(userInfo.language, false);
            userDisplayName = userInfo.displayName;
            userEMail = userInfo.eMail;
        }

        /// <summary>
        /// Resolves once the new dictionary is in place. Rejects if no settings entry can be chosen
        /// or if any language pack fails to load.
        /// </summary>
        public IPromise TrySetLanguage(Language newLanguage, bool userCommand)
        {
            var deferred = new Deferred();

            ProjectLocalization.GetFromServer().Done(projLocalization =>
            {
                var localizations = projLocalization.Localizations;
                ProjectLocalization.Localization localizationByCurrentLanguage = null;
                ProjectLocalization.Localization localizationBySystemLanguage = null;
                ProjectLocalization.Localization localizationToApply = null;

                for (int i = 0; i < localizations.Length; i++)
                {
                    // Preference order, applied below: the requested language, then the entry
                    // whose number equals Application.systemLanguage, then the first entry with at
                    // least one pack. For the first two, a later match overwrites an earlier one.
                    // Example: entries English and German, where only English has packs.
                    // Requesting Undefined on a German system still picks German, which then gets
                    // only custom texts.
                    if (newLanguage != Language.Undefined && localizations[i].Language == newLanguage)
                        localizationByCurrentLanguage = localizations[i];

                    // Compares raw enum numbers, so a match needs the Language value to equal the
                    // SystemLanguage value.
                    if ((int)localizations[i].Language == (int)Application.systemLanguage)
                        localizationBySystemLanguage = localizations[i];

                    if (localizations[i].LanguagePackNames != null && localizations[i].LanguagePackNames.Length > 0 && localizationToApply == null)
                        localizationToApply = localizations[i];
                }

                localizationToApply = localizationByCurrentLanguage ?? localizationBySystemLanguage ?? localizationToApply;

                if (localizationToApply == null)
                {
                    Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.EX_Localization_LoadFailed, "Localization is failed to load, don't you forget to assign it?");
                    deferred.Reject();
                    return;
                }

                // The current language and data change only after every pack has loaded, so a
                // failed merge leaves the earlier dictionary in place.
                GetConsolidatedDictionary(localizationToApply).Done(localizationData =>
                {
                    currentLanguage = localizationToApply.Language;
                    currentLocalizationData = localizationData;
                    deferred.Resolve();
                }).Fail(() => {
                    Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.EX_Localization_LoadFailed, "Localization consolidation failed");
                    deferred.Reject();
                });
            }).Fail(() => {
                Core_old.GetLogKeeper().LogError(GetType(), LocalizationKey.EX_Localization_LoadFailed, "Loading localization failed");
                deferred.Reject();
            });

            // Every finished attempt, success or failure, re-renders the tracked controls.
            deferred.Always(() => { UpdateAllTargets(); });

            if (userCommand)
            {
                // A language chosen by the user is saved to the user's record, but only on success
                // and only when a current user and team exist.
                deferred.Done(() =>
                {
                    UserInfo user; TeamInfo team;
                    if(Root.Root.Profile.TryGetCurrents(out user, out team))
                    Root.Root.Data.Users.SetLanguage(user.id, currentLanguage);
                });
            }

            deferred.Fail(() =>
            {
                // a localization that works is kept until a later load succeeds
                if (currentLanguage != Language.Undefined)
                    return;
                // When no language was ever applied, the data is set to null, and Localize then
                // shows placeholders.
                currentLanguage = Language.Undefined;
                currentLocalizationData = null;
            });

            return deferred;
        }

        public Language GetCurrentLanguage()
        {
            return currentLanguage;
        }

        private IPromise<Dictionary<string,string>> GetConsolidatedDictionary(ProjectLocalization.Localization source)
        {
            var deferred = new Deferred<Dictionary<string, string>>();

            // Packs load one after another: next fetches the pack at the current index, merges it
            // and calls itself again. The call past the last pack adds the custom texts and
            // resolves.
            var languagePacks = source.LanguagePackNames;
            var result = new Dictionary<string, string>();
            var currentLanguagePackIndex = 0;
            Action next = null;
            next = () =>
            {
                if (languagePacks.Length <= currentLanguagePackIndex)
                {
                    var customLocalizations = Core_old.GetConfiguration().GetCustomLocalizations();
                    if (customLocalizations != null)
                    {
                        foreach (var l in customLocalizations)
                        {
                            if (l.Language == source.Language || l.Language == Language.Any)
                            {
                                // Custom texts for this language or for Language.Any override pack
                                // entries with the same key.
                                result[l.Key] = l.Text;
                            }
                        }
                    }

                    // Iterates a copy of the keys because the loop writes to the dictionary;
                    // values equal to the empty-text marker, ignoring case, become empty strings.
                    foreach (var key in new List<string>(result.Keys))
                        if (string.Equals(Defaults.EmptyTextMarker, result[key], StringComparison.CurrentCultureIgnoreCase))
                            result[key] = "";

                    deferred.Resolve(result);
                    return;
                }

                var languagePack = languagePacks[currentLanguagePackIndex];
                Root.Root.Data.Localization.GetById(languagePacks[currentLanguagePackIndex]).Done(translations =>
                {
                    foreach (var pair in translations.values)
                    {
                        // Entries with an empty key or value are skipped. A later pack overwrites
                        // an earlier one's key, so if packs A and then B both define a key, B's
                        // text is kept.
                        if(!string.IsNullOrEmpty(pair.key) && !string.IsNullOrEmpty(pair.value))
                        {
                            if (result.ContainsKey(pair.key))
                                result[pair.key] = pair.value;
                            else
                                result.Add(pair.key, pair.value);
                        }
                    }
                    currentLanguagePackIndex++;
                    next();
                }).Fail(() =>
                {
                    Debug.LogError("language pack '" + languagePack + "' not found on server");
                    // One missing pack rejects the whole merge, and no later packs are requested.
                    deferred.Reject();
                });
            };
            next();

            return deferred;
        }

        private string Localize(string textKey, params object[] args)
        {
            // A missing key is logged and stored as #key#, so the key "Title" renders as #Title#,
            // and later lookups return that placeholder without logging again.
            if (currentLocalizationData == null || currentLocalizationData.ContainsKey(textKey) == false)
            {
                Debug.LogErrorFormat("localization for key {0} not found", textKey);
                if (currentLocalizationData == null)
                    currentLocalizationData = new Dictionary<string, string>();
                currentLocalizationData.Add(textKey, "#" + textKey + "#");
            }

            // Format arguments are applied first, then the user tokens are replaced in the
            // formatted text.
            return
                string.Format(currentLocalizationData[textKey], args)
                    .Replace("$username", userDisplayName)
                    .Replace("$address", userEMail);
        }

        string RootInterfaces.ILocalization.Localize(LocalizationKey textKey, params object[] args)
        {
            // Enum keys are looked up by their member name.
            return Localize(textKey.ToString(), args);
        }

        public string Localize(LocalizationKey key)
        {
            // Calls the explicit interface method with an empty argument array, so the text still
            // goes through string.Format.
            return ((RootInterfaces.ILocalization)this).Localize(key, new object[0]);
        }

        string RootInterfaces.ILocalization.Localize(LocalizationKeyKeeper textKey, params object[] args)
        {
            return Localize(textKey.GetLocalizationKey(), args);
        }

        void RootInterfaces.ILocalization.Localize(Text textControl, LocalizationKey textKey, object[] args)
        {
            Localize(textControl, textKey.ToString(), args);
        }

        void RootInterfaces.ILocalization.Localize(Text textControl, LocalizationKeyKeeper textKey, object[] args)
        {
            Localize(textControl, textKey.GetLocalizationKey(), args);
        }

        void RootInterfaces.ILocalization.SetCustomText(Text textControl, string text, object[] args)
        {
            // Untracking the control keeps later language loads from overwriting the custom text.
            RemoveTarget(textControl);
            textControl.text = string.Format(text, args);
        }

        void RootInterfaces.ILocalization.SetCustomText(Text textControl, string text)
        {
            RemoveTarget(textControl);
            textControl.text = text;
        }

        private void Localize(Text textControl, string textKey, params object[] args)
        {
            // Tracking the control with its key and arguments lets UpdateAllTargets redo it after
            // a language change; any earlier tracking of the same control is replaced.
            var target = new LocalizationTarget { textControl = textControl, key = textKey, arguments = args };
            RemoveTarget(textControl);
            localizationTargets.Add(target);
            Localize(target);
        }

        private bool Localize(LocalizationTarget target)
        {
            // A destroyed control tests false under Unity's object check, and returning false lets
            // UpdateAllTargets drop it.
            if (target.textControl)
            {
                target.textControl.text = Localize(target.key, target.arguments);
                UpdateTextControlFont(target.textControl);
                return true;
            }

            return false;
        }

        private void UpdateTextControlFont(Text target)
        {
            short? fontSize = null;
            // Best-fit text has no fixed size, so no size is passed and the font is picked for the
            // language alone.
            if (!target.resizeTextForBestFit)
                fontSize = (short)target.fontSize;

            // The font follows currentLanguage, so switching language can also switch fonts.
            target.font = Core_old.FontsProvider.GetFont(fontSize, currentLanguage);
        }

        private void RemoveTarget(Text textControlToRemove)
        {
            for (int i = localizationTargets.Count - 1; i >= 0; i--)
            {
                var target = localizationTargets[i];
                // Also prunes entries whose controls have been destroyed; walking backwards keeps
                // RemoveAt from skipping items.
                if (!target.textControl || target.textControl == textControlToRemove)
                    localizationTargets.RemoveAt(i);
            }
        }

        private void UpdateAllTargets()
        {
            for (int i = localizationTargets.Count - 1; i >= 0; i--)
            {
                if (!Localize(localizationTargets[i]))
                    localizationTargets.RemoveAt(i);
            }
        }

        /// <summary>
        /// Remembers what a Text control shows so it can be localized again.
        /// </summary>
        public class LocalizationTarget
        {
            public Text textControl;
            public string key;
            public object[] arguments;
        }
    }
}
