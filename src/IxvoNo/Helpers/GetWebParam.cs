/*
 * Reads one query-string parameter from the page URL, and uses the cached test-tools URL override
 * instead of Application.absoluteURL when one is set.
 */
using System;
using IxvoNo.Root;
using UnityEngine;

namespace IxvoNo.Helpers
{
    public static class GetWebParam
    {
        public static bool TryGetValue(string paramName, out string paramValue)
        {
            var uri = Application.absoluteURL;
            Configuration.TestTools config;
            if (Root.Root.LocalCache.Typed.TryLoad<Configuration.TestTools>(out config))
            {
                if (!string.IsNullOrEmpty(config.webglAbsoluteUrlOverride))
                {
                    uri = config.webglAbsoluteUrlOverride;
                }
            }

            var uriQuery = new System.Uri(uri).Query;

            // Strips the leading ? and splits pairs on & or ;, so for "?a=1;lang=en" and the name
            // "lang" the value is "en", returned as raw text with no URL decoding.
            string[] pairs = uriQuery.TrimStart(new char[] { '?' }).Split(new char[] { '&', ';' });

            foreach (var item in pairs)
            {
                // The first pair that starts with the name followed by = wins; if no pair matches,
                // the method returns false and an empty string.
                if (item.StartsWith(paramName + "="))
                {
                    paramValue = item.Substring(paramName.Length + 1);
                    return true;
                }
            }

            paramValue = string.Empty;
            return false;
        }
    }
}
