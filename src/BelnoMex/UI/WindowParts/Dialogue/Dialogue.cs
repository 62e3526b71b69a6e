/*
 * Runs a scripted conversation from a Config: ShowDialogue shows the first bot line, each bot line
 * offers user answers as buttons, and a chosen answer is echoed before the bot's reply follows
 * after a delay, until some line finishes the dialogue. The promise from ShowDialogue is resolved
 * once, from Finish or, if the object is destroyed first, with the no-action result. One coroutine
 * handle, timeout, holds whichever timer is pending: the no-action auto hide or the delayed hide
 * after a non-immediate finish.
 */
using System.Collections;
using System.Collections.Generic;
using BelnoMex.Dialogues;
using IxvoNo.Common.Promises;
using UnityEngine;
using UnityEngine.UI;

namespace BelnoMex.UI.WindowParts.Dialogue
{
    public class Dialogue : IxvoNo.UI.Common.Base
    {
        public Text botText;
        public RectTransform answersContainer;
        public Button answerButtonTemplate;

        private readonly List<Button> answerButtons = new List<Button>();
        private Config config;
        private Deferred<Results> deferred;
        private bool destroyWhenFinished;
        private Coroutine timeout;

        public IPromise<Results> ShowDialogue(Config config, bool destroyWhenFinished)
        {
            this.config = config;
            this.destroyWhenFinished = destroyWhenFinished;
            deferred = new Deferred<Results>();
            gameObject.SetActive(true);
            // The template stays inactive; AddAnswer clones it for each answer.
            answerButtonTemplate.gameObject.SetActive(false);
            ShowBotLine(config.GetById(config.firstLineId) as DialogueLineBot);
            return deferred;
        }

        private void ShowBotLine(DialogueLineBot line)
        {
            ClearAnswers();
            // A null line, as when the looked-up entry is no bot line, ends the dialogue with
            // endDialogueResult after the hide delay.
            if (line == null)
            {
                Finish(config.endDialogueResult, false);
                return;
            }

            Localize(botText, line.localizationKey);

            if (line.finishDialogue)
            {
                Finish(line.finishDialogueResult, line.finishDialogueImmediately);
                return;
            }

            foreach (var userLine in config.GetUserChoices(line))
                AddAnswer(userLine);

            // The no-action timer starts only after the answers are shown, and lines marked
            // blocksAutoHide keep the dialogue open until an answer is chosen.
            if (config.autoHideOnNoAction && !line.blocksAutoHide)
                StartTimeout(config.noActionTimeOut, config.noActionResult);
        }

        private void AddAnswer(DialogueLineUser userLine)
        {
            var button = Instantiate(answerButtonTemplate);
            button.transform.SetParent(answersContainer, false);
            button.gameObject.name = userLine.id;
            button.gameObject.SetActive(true);
            var label = button.GetComponentInChildren<Text>();
            if (label == null)
            {
                var labelObject = new GameObject("Text", typeof(RectTransform));
                labelObject.transform.SetParent(button.transform, false);
                label = labelObject.AddComponent<Text>();
            }
            Localize(label, userLine.localizationKey);
            label.color = userLine.answerButtonTextColor;
            if (button.targetGraphic != null)
                button.targetGraphic.color = userLine.answerButtonBackgroundColor;
            // Each listener captures its own userLine.
            button.onClick.AddListener(() => OnAnswer(userLine));
            answerButtons.Add(button);
        }

        private void OnAnswer(DialogueLineUser userLine)
        {
            // The pending no-action timer is stopped first, so it cannot end the dialogue during
            // the reply delay.
            StopTimeout();
            ClearAnswers();
            // The chosen answer's text is shown in the bot text field until the reply arrives.
            Localize(botText, userLine.localizationKey);
            if (userLine.finishDialogue)
            {
                Finish(userLine.finishDialogueResult, userLine.finishDialogueImmediately);
                return;
            }
            StartCoroutine(ReplyLater(config.GetById(userLine.botAnswerId) as DialogueLineBot));
        }

        private IEnumerator ReplyLater(DialogueLineBot line)
        {
            yield return new WaitForSeconds(config.delayBeforeReplyToUser);
            ShowBotLine(line);
        }

        private void StartTimeout(float seconds, Results result)
        {
            StopTimeout();
            timeout = StartCoroutine(FinishLater(seconds, result));
        }

        private void StopTimeout()
        {
            if (timeout != null)
                StopCoroutine(timeout);
            timeout = null;
        }

        private IEnumerator FinishLater(float seconds, Results result)
        {
            yield return new WaitForSeconds(seconds);
            // Cleared before Finish, so the StopTimeout inside Finish does not try to stop this
            // running coroutine.
            timeout = null;
            Finish(result, true);
        }

        private void Finish(Results result, bool immediately)
        {
            // A non-immediate finish waits endDialogueHideTimeOut seconds, then comes back here
            // with immediately set to true.
            if (!immediately)
            {
                StartTimeout(config.endDialogueHideTimeOut, result);
                return;
            }

            StopTimeout();
            ClearAnswers();
            if (deferred != null)
            {
                var finished = deferred;
                // The field is cleared before resolving, so a later OnDestroy or second Finish
                // cannot resolve it again.
                deferred = null;
                finished.Resolve(result);
            }
            if (destroyWhenFinished)
                Destroy(gameObject);
            else
                gameObject.SetActive(false);
        }

        private void ClearAnswers()
        {
            foreach (var button in answerButtons)
                Destroy(button.gameObject);
            answerButtons.Clear();
        }

        private void OnDestroy()
        {
            // If the object is destroyed before finishing, the caller still gets an answer: the
            // no-action result.
            if (deferred != null)
            {
                var finished = deferred;
                deferred = null;
                finished.Resolve(config.noActionResult);
            }
        }
    }
}
