/*
 * Labeled button that runs its click callback once, until the callback re-arms it through
 * ButtonProcessResultCallbacks. The three Initialize overloads differ only in the label: cleared,
 * or localized from a key or a key keeper.
 */
using System;
using IxvoNo.DTS.Localization;
using IxvoNo.Utility;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls
{
	public class SimpleButton : Base
	{
		public Text buttonLabel1;

		public Button button;

		private bool sendOnClick = true;

		protected override Text MainTextLabel => buttonLabel1;

		public virtual void Initialize(Action<ButtonProcessResultCallbacks> onClick)
		{
			SetCustomText(buttonLabel1, string.Empty);
			ApplyOnClick(onClick);
		}

		public virtual void Initialize(LocalizationKey buttonLabelText, Action<ButtonProcessResultCallbacks> onClick)
		{
			SetLabel(buttonLabelText);
			ApplyOnClick(onClick);
		}

		public virtual void Initialize(LocalizationKeyKeeper buttonLabelText, Action<ButtonProcessResultCallbacks> onClick)
		{
			SetLabel(buttonLabelText);
			ApplyOnClick(onClick);
		}

		private void ApplyOnClick(Action<ButtonProcessResultCallbacks> onClick)
		{
			if (onClick != null)
			{
				button.onClick.AddListener(delegate
				{
					if (sendOnClick)
					{
						sendOnClick = false;
						onClick(new ButtonProcessResultCallbacks(delegate
						{
							sendOnClick = true;
						}));
					}
				});
			}
			// With a null callback the button is left non-interactable; a later SetEnabledState
			// call can still enable it.
			SetEnabledState(onClick != null);
		}

		public override void ResetControl()
		{
			button.onClick.RemoveAllListeners();
		}

		public void SetEnabledState(bool isEnabled)
		{
			button.interactable = isEnabled;
		}
	}
}
