/*
 * Builds a single-choice button group. The button array is cloned from, or trimmed, until there is
 * one button per value, and each button shows its value. Clicking a different value recolors every
 * button and reports the new selection. The selected value lives in a closure shared by all click
 * listeners.
 */
using System;
using System.Collections.Generic;
using IxvoNo.DTS.Localization;
using UnityEngine.Events;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls
{
	public class RadioButton : Base
	{
		public Button[] buttons;

		public UnityEngine.Color selectedColor;

		public UnityEngine.Color notSelectedColor;

		protected override Text MainTextLabel => null;

		public virtual void Initialize(string[] values, string selectedValue, Action<string> onSelectedValueChanged)
		{
			List<Button> availableButtons = new List<Button>(buttons);
			while (availableButtons.Count < values.Length)
			{
				// Clones copy the first button's parent and scale, so the array must hold at least
				// one button when values outnumber it.
				Button b = UnityEngine.Object.Instantiate(availableButtons[0]);
				b.GetComponent<UnityEngine.RectTransform>().SetParent(availableButtons[0].GetComponent<UnityEngine.RectTransform>().parent);
				b.GetComponent<UnityEngine.RectTransform>().localScale = availableButtons[0].GetComponent<UnityEngine.RectTransform>().localScale;
				availableButtons.Add(b);
			}
			while (availableButtons.Count > values.Length)
			{
				// Extra buttons are removed from the front, so the last ones in the array are the
				// ones kept.
				UnityEngine.Object.Destroy(availableButtons[0].gameObject);
				availableButtons.RemoveAt(0);
			}
			Action updateSelectedColor = delegate
			{
				for (int j = 0; j < values.Length; j++)
				{
					availableButtons[j].GetComponent<UnityEngine.UI.Image>().color = ((values[j] == selectedValue) ? selectedColor : notSelectedColor);
				}
			};
			for (int i = 0; i < values.Length; i++)
			{
				string value = values[i];
				availableButtons[i].onClick.AddListener(delegate
				{
					// Clicking the value that is already selected does nothing, so the callback
					// fires only on a real change.
					if (value != selectedValue)
					{
						selectedValue = value;
						updateSelectedColor();
						onSelectedValueChanged(selectedValue);
					}
				});
				availableButtons[i].GetComponentInChildren<Text>().text = value;
			}
			updateSelectedColor();
			// Stores the resized set so that ResetControl clears listeners on the buttons now in
			// use.
			buttons = availableButtons.ToArray();
		}

		public override void ResetControl()
		{
			for (int i = 0; i < buttons.Length; i++)
			{
				buttons[i].onClick.RemoveAllListeners();
			}
		}
	}
}
