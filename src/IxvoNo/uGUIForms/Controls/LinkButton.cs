/*
 * Text button that forwards clicks to the Initialize callback. ResetControl removes every click
 * listener, including ones added by earlier Initialize calls.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls
{
	public class LinkButton : Base
	{
		public Text buttonLabel;
		public Button button;
		
		protected override Text MainTextLabel => buttonLabel;

		public void Initialize(Action onClick)
		{
			button.onClick.AddListener(()=>onClick());
		}

		public override void ResetControl()
		{
			button.onClick.RemoveAllListeners();
		}
	}
}
