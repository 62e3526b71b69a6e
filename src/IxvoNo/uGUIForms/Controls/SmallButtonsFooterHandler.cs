/*
 * Footer of five small buttons. It localizes their labels and wires delete, revisions, measure and
 * full menu to the caller's callbacks, while undo always calls UndoHistory.UndoOneStep. A button
 * given a null callback is hidden. ResetControl removes the listeners so a reused footer does not
 * call earlier handlers.
 */
using System;
using IxvoNo.DTS.Localization;
using static BelnoMex.Core;
using UnityEngine.Events;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls
{
	public class SmallButtonsFooterHandler : Base
	{
		public Button deleteButton;

		public Button revisionsButton;

		public Button measureButton;

		public Button fullMenuButton;

		public Button undoButton;

		public Text deleteButtonText;

		public Text revisionsButtonText;

		public Text measureButtonText;

		public Text fullMenuButtonText;

		public Text undoButtonText;

		protected override Text MainTextLabel => null;

		public void Init(Action onDeleteButton, Action onRevisionsButton, Action onMeasureButton, Action onFullMenuButton)
		{
			Localize(deleteButtonText, LocalizationKey._37);
			Localize(revisionsButtonText, LocalizationKey._38);
			Localize(measureButtonText, LocalizationKey._39);
			Localize(fullMenuButtonText, LocalizationKey._40);
			Localize(undoButtonText, LocalizationKey._41);
			SetupButton(deleteButton, onDeleteButton);
			SetupButton(revisionsButton, onRevisionsButton);
			SetupButton(measureButton, onMeasureButton);
			SetupButton(fullMenuButton, onFullMenuButton);
			// A method group is never null, so the undo button is always shown.
			SetupButton(undoButton, UndoHistory.UndoOneStep);
		}

		private void SetupButton(Button button, Action onClick)
		{
			button.gameObject.SetActive(onClick != null);
			button.onClick.AddListener(delegate
			{
				if (onClick != null)
				{
					onClick();
				}
			});
		}

		public override void ResetControl()
		{
			deleteButton.onClick.RemoveAllListeners();
			revisionsButton.onClick.RemoveAllListeners();
			measureButton.onClick.RemoveAllListeners();
			fullMenuButton.onClick.RemoveAllListeners();
			undoButton.onClick.RemoveAllListeners();
		}
	}
}
