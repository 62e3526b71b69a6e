/*
 * Wraps a search text input. Each edit and each submit is stripped of leading and trailing line
 * breaks, and the cleaned text goes to optional change and submit callbacks.
 */
using System;
using IxvoNo.DTS.Localization;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls
{
	public class SearchPanel : Base
	{
		public InputField input;

		public void Initialize(Action<string> onTextChange, Action<string> onSubmit, string defaultValue = null)
		{
			input.text = (string.IsNullOrEmpty(defaultValue) ? string.Empty : defaultValue);
			input.onValueChanged.AddListener(delegate(string newValue)
			{
				input.text = clearEOL(newValue);
				if (onTextChange != null)
				{
					onTextChange(input.text);
				}
			});
			input.onEndEdit.AddListener(delegate(string newValue)
			{
				input.text = clearEOL(newValue);
				if (onSubmit != null)
				{
					onSubmit(input.text);
				}
			});
		}

		public override void ResetControl()
		{
			input.onValueChanged.RemoveAllListeners();
			input.onEndEdit.RemoveAllListeners();
		}

		private string clearEOL(string newValue)
		{
			// Trim removes only line breaks at the two ends; line breaks in the middle stay.
			return newValue.Trim('\n', '\r');
		}

		protected override Text MainTextLabel => null;
	}
}
