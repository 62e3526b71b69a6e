/*
 * Shows queued toast messages one at a time. Each Show clones the hidden template text into a new
 * queue entry, and because MainTextLabel returns the newest entry, the following SetLabel writes
 * into that clone. A coroutine started in Start waits for entries, takes an externally supplied
 * lock, slides and fades the oldest entry in, holds it, slides it out, destroys it and releases
 * the lock. Initialize must supply the lock delegates before the first message is queued, because
 * the coroutine calls them once the queue is non-empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IxvoNo.API.Enums;
using IxvoNo.Network;
using UnityEngine;
using UnityEngine.UI;
using IxvoNo.Data;
using IxvoNo.DTS.Localization;

namespace IxvoNo.uGUIForms.Controls
{
	public abstract class Notification : Base
	{
		public Text text;
		public GameObject[] disableListWhenIdle;
		
		protected override Text MainTextLabel
		{
			get
			{
				// Returns the last entry, so the Show overloads label the clone that QueueText has
				// just added. Returns null when the queue is empty.
				if (notificationsQueue.Count <= 0)
					return null;

				return notificationsQueue[notificationsQueue.Count - 1];
			}
		}

		private List<Text> notificationsQueue = new List<Text>();

		protected RectTransform rectTransform;
		protected CanvasGroup canvasGroup;

		/// <summary>
		/// The coroutine holds this lock for the whole show/hold/hide cycle of one message.
		/// </summary>
		private Func<bool> tryGetLock;
		private Action releaseLock;
		
		private Vector2 hiddenPosition = Vector2.zero;
		private Vector2 shownPosition = new Vector2(0, Defaults.RoundButtonOffset);

		public void Initialize(Func<bool> tryGetLock, Action releaseLock)
		{
			this.tryGetLock = tryGetLock;
			this.releaseLock = releaseLock;
		}

		private void Awake()
		{
			rectTransform = GetComponent<RectTransform>();
			// Only the clones are ever shown; the template itself stays inactive.
			canvasGroup = gameObject.AddComponent<CanvasGroup>();
			text.gameObject.SetActive(false);
		}

		private void Start()
		{
			StartCoroutine(NotificationsHandler());
		}

		public void Show(ServerError message)
		{
			QueueText();

			SetLabel(ServerErrorToLocalizableKey.ToTextString(message));
		}
		
		public void Show(LocalizationKey message, params object[] args)
		{
			QueueText();

			SetLabel(message, args);
		}
		
		public void Show(string message, params object[] args)
		{
			QueueText();

			SetLabel(message, args);
		}

		private void QueueText()
		{
			var queuedText = Instantiate(text, text.transform.parent);
			queuedText.gameObject.SetActive(false);
			notificationsQueue.Add(queuedText);
		}

		private IEnumerator NotificationsHandler()
		{
			rectTransform.anchoredPosition = hiddenPosition;
			canvasGroup.alpha = 0;
			SetContentEnabled(false);

			while (true)
			{
				while (notificationsQueue.Count == 0)
				{
					// Polls every half second while the queue is empty.
					yield return new WaitForSeconds(0.5f);
				}

				// Retries every frame until the lock is granted.
				while (tryGetLock() == false)
				{
					yield return null;
				}

				// ResetControl may have emptied the queue while the coroutine waited, so the lock
				// is released and the wait starts over.
				if (notificationsQueue.Count == 0)
				{
					releaseLock();
					continue;
				}

				SetContentEnabled(true);

				var shown = notificationsQueue[0];
				shown.gameObject.SetActive(true);

				float startTime = Time.time;

				while (true)
				{
					// t rises from 0 to 1 over ShowHideAnimationTime; for example, halfway
					// through, both alpha and position are at 0.5. The hide loop below only moves
					// the position, and alpha snaps to 0 afterwards.
					float t = Mathf.Clamp01((Time.time - startTime) / Defaults.ShowHideAnimationTime);

					canvasGroup.alpha = t;
					rectTransform.anchoredPosition = Vector2.Lerp(hiddenPosition, shownPosition, t);

					if (t >= 1)
						break;

					yield return null;
				}

				yield return new WaitForSeconds(Defaults.NotificationShowTime);

				startTime = Time.time;

				while (true)
				{
					float t = Mathf.Clamp01((Time.time - startTime) / Defaults.ShowHideAnimationTime);

					rectTransform.anchoredPosition = Vector2.Lerp(shownPosition, hiddenPosition, t);

					if (t >= 1)
						break;

					yield return null;
				}

				canvasGroup.alpha = 0;

				SetContentEnabled(false);

				// ResetControl may already have destroyed the entry; Remove does nothing if the
				// list was cleared.
				if (shown)
					Destroy(shown.gameObject);
				notificationsQueue.Remove(shown);

				releaseLock();
			}
		}
		
		private void SetContentEnabled(bool contentEnabled)
		{
			for (int i = 0; i < disableListWhenIdle.Length; i++)
			{
				disableListWhenIdle[i].SetActive(contentEnabled);
			}
		}
		
		public override void ResetControl()
		{
			// Also destroys an entry that is currently on screen; the coroutine keeps running and
			// skips destroying it again.
			for (int i = 0; i < notificationsQueue.Count; i++)
			{
				Destroy(notificationsQueue[i].gameObject);
			}
			notificationsQueue.Clear();
		}
	}
}
