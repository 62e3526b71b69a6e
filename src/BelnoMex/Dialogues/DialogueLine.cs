/*
 * Serializable dialogue line data: a shared base with id, localization key and finish flags, a bot
 * line listing possible user answer ids, and a user line naming the bot reply and its button
 * colors.
 */
using System;
using IxvoNo.DTS.Localization;
using UnityEngine;

namespace BelnoMex.Dialogues
{
    public abstract class DialogueLine
    {
        [SerializeField] public string id;
        [SerializeField] public LocalizationKeyKeeper localizationKey;

        [SerializeField] public bool finishDialogue;
        [SerializeField] public bool finishDialogueImmediately;
        [SerializeField] public Results finishDialogueResult;
    }

    [Serializable]
    public class DialogueLineBot : DialogueLine
    {
        [SerializeField] public bool blocksAutoHide;
        /// <summary>
        /// Resolved against Config.userPhrases by GetUserChoices.
        /// </summary>
        [SerializeField] public string[] userAnswerIds;
    }

    [Serializable]
    public class DialogueLineUser : DialogueLine
    {
        [SerializeField] public string botAnswerId;
        [SerializeField] public Color answerButtonBackgroundColor;
        [SerializeField] public Color answerButtonTextColor;
    }
}
