/*
 * Describes which language packs each project language uses, stored as a JSON server setting.
 * GetFromServer reads the setting and retries every five seconds while it is empty or the request
 * fails. The returned promise therefore resolves only once a value arrives, and nothing ever
 * rejects it. FromJson and GetAsJson convert with Unity's JsonUtility, which fills the public
 * Localizations array.
 */
using IxvoNo.Common.Promises;
using IxvoNo.Data;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;
using UnityEngine;

namespace IxvoNo.Localization
{
    public class ProjectLocalization
    {
        [SerializeField]
        public Localization[] Localizations;

        [System.Serializable]
        public class Localization
        {
            [SerializeField]
            public Language Language;
            [SerializeField]
            public string[] LanguagePackNames;
        }

        public static IPromise<ProjectLocalization> GetFromServer()
        {
            var deferred = new Deferred<ProjectLocalization>();

            System.Action attempt = null;
            attempt = () =>
            {
                Root.Root.Data.Settings.Get(SettingPrivateKey.LocalizationSettings).Done(json =>
                {
                    if (string.IsNullOrEmpty(json))
                    {
                        Debug.LogError("Receiving project localization settings from server failed (no LocalizationSettings found)");
                        // An empty value is treated like a failed request and retried after five
                        // seconds.
                        Common.Timers.Timers.Wait(5f, null).Done(attempt);
                        return;
                    }
                    deferred.Resolve(FromJson(json));
                }).Fail(ex =>
                {
                    Debug.LogError("Receiving project localization settings from server failed (failed to retrieve settings)");

                    Debug.LogException(ex);
                    Common.Timers.Timers.Wait(5f, null).Done(attempt);
                });
            };

            attempt();

            return deferred;
        }

        public static ProjectLocalization FromJson(string input)
        {
            // Empty input gives an instance with no localizations instead of being passed to
            // JsonUtility.
            if (string.IsNullOrEmpty(input))
                return new ProjectLocalization { Localizations = new Localization[0] };

            return JsonUtility.FromJson<ProjectLocalization>(input);
        }

        public string GetAsJson()
        {
            return JsonUtility.ToJson(this);
        }
    }
}
