/*
 * Button with a color swatch: Initialize sets the swatch and wires the click, SetValue recolors it
 * later, and ResetControl removes click listeners.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions.Extensions;

namespace IxvoNo.uGUIForms.Controls
{
	public class ProductOptionColor : Base
	{
		public Button Button;
		public Text ButtonText;
		public Image ColorIndicator;
		
		protected override Text MainTextLabel => ButtonText;
		
		public void Initialize(Color currentValue, Action onClick)
		{
			SetValue(currentValue);

			Button.onClick.AddListener(() => onClick());
		}

		public void SetValue(Color value)
		{
			ColorIndicator.color = value;
		}

		public override void ResetControl()
		{
			Button.onClick.RemoveAllListeners();
		}
	}
}
