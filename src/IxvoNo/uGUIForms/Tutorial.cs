/*
 * Stores a seen flag in PlayerPrefs as 1 or 0 and saves at once; any other value, or a missing
 * key, reads as not seen. Initialize builds a popup whose Accept button reports its work done and
 * then calls onDone, and the returned promise is already resolved.
 */
using System;
using IxvoNo.Common.Promises;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Layouts;
using UnityEngine;

namespace IxvoNo.uGUIForms
{
    /// <summary>
    /// shown once after the first login (the flag is kept in PlayerPrefs); Accept goes on
    /// </summary>
    public class Tutorial : BasePopup<OneColumnPopup>
    {
        private const string AlreadySeenKey = "IxvoNo.uGUIForms.Tutorial.AlreadySeen";

        public static bool GetAlreadySeenFlag()
        {
            return PlayerPrefs.GetInt(AlreadySeenKey, 0) == 1;
        }

        public static void SetAlreadySeenFlag(bool alreadySeen)
        {
            PlayerPrefs.SetInt(AlreadySeenKey, alreadySeen ? 1 : 0);
            PlayerPrefs.Save();
        }

        public IPromise Initialize(Action onDone)
        {
            CreateLayout();

            AddRoundButton<Accept>(Anchor.LowerCenter).Initialize(callbacks =>
            {
                callbacks.ProcessedAndOpenAnotherForm();
                onDone();
            });

            return new Deferred().Resolve();
        }
    }
}
