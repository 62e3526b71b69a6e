/*
 * A ScriptableObject holds one dialogue: its starting line id, timeout and result settings, and
 * arrays of bot and user lines. Lookups resolve line ids against those two arrays.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BelnoMex.Dialogues
{
    public class Config : ScriptableObject
    {
        [Header("First dialogue line")]
        [SerializeField] public string firstLineId;

        [Header("Auto hide when no action happened")]
        [SerializeField] public bool autoHideOnNoAction;
        [SerializeField] public float noActionTimeOut = 10;
        [SerializeField] public Results noActionResult = Results.NoAnswer;

        [Header("End of dialogue")]
        [SerializeField] public float endDialogueHideTimeOut = 5;
        [SerializeField] public Results endDialogueResult;
        [SerializeField] public float delayBeforeReplyToUser = 1.5f;

        [Header("Content config")]
        [SerializeField] public DialogueLineBot[] botPhrases;
        [SerializeField] public DialogueLineUser[] userPhrases;

        /// <summary>
        /// Bot lines are searched before user lines and the first id match is returned, so a bot
        /// line wins when both arrays share an id. Returns null when nothing matches. The static
        /// string.Equals is ordinal and case-sensitive.
        /// </summary>
        public DialogueLine GetById(string lineId)
        {
            foreach (var phrase in botPhrases)
                if (string.Equals(phrase.id, lineId))
                    return phrase;

            foreach (var phrase in userPhrases)
                if (string.Equals(phrase.id, lineId))
                    return phrase;

            return null;
        }

        /// <summary>
        /// Yields user lines in the order of lineBot.userAnswerIds. An id matching several user
        /// lines yields each of them, and an id with no match is skipped silently.
        /// </summary>
        public IEnumerable<DialogueLineUser> GetUserChoices(DialogueLineBot lineBot)
        {
            foreach (var userLineId in lineBot.userAnswerIds)
                foreach (var phrase in userPhrases)
                    if (string.Equals(phrase.id, userLineId))
                        yield return phrase;
        }
    }
}
