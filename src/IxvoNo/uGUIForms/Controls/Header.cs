/*
 * Title header with a minimize button that is visible only when Initialize receives a callback.
 * Listeners added by Initialize remain until ResetControl removes them and hides the button again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls
{
	public class Header : Base
	{
		public Text title;
		public Button minimizeButton;

		protected override Text MainTextLabel => title;

		public void Initialize(Action onMinimize = null)
		{
			minimizeButton.gameObject.SetActive(false);
				
			if (onMinimize != null)
			{
				minimizeButton.gameObject.SetActive(true);
				minimizeButton.onClick.AddListener(() =>
				{
					onMinimize();
				});
			}
			else
			{
				minimizeButton.gameObject.SetActive(false);
			}
		}

		public override void ResetControl()
		{
			minimizeButton.onClick.RemoveAllListeners();
			minimizeButton.gameObject.SetActive(false);
		}
	}
}
