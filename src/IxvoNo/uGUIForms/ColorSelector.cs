/*
 * Popup that offers one colour button per entry plus a lower-left cancel button. Clicking a colour
 * button passes its colour to onColorSelected. The cancel button receives onCancel.
 */
namespace IxvoNo.uGUIForms
{	
	using System;
	using Common.Promises;
	using UnityExtensions.Extensions;
	using uGUIForms.Controls;
	using Layouts;
	using Utility;
	using UnityEngine;

	public class ColorSelector : BasePopup<SelectorPopup>
	{
		private Controls.Cancel noButton;

		public IPromise Initialize(Color[] colors, Action<ButtonProcessResultCallbacks> onCancel, Action<Color> onColorSelected )
		{
			CreateLayout();

			for (int i = 0; i < colors.Length; i++)
			{
				// Copying into a local gives each lambda its own colour; a lambda reading
				// colors[i] would see the loop's final i.
				var c = colors[i];
				ProductOptionColor btn = InstantiateControl<ProductOptionColor>(this.Layout.panel.transform);
				btn.Initialize(c, () => onColorSelected(c));
				btn.SetLabelEmpty();
			}

			noButton = AddRoundButton<Cancel>(Anchor.LowerLeft, 1.0f);
			noButton.Initialize(onCancel);
			
			return new Deferred().Resolve();
		}
	}
}
