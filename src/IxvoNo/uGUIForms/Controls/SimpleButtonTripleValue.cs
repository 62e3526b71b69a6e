/*
 * Button with three text labels, for example showing "A: B". Each Initialize clears the second and
 * third labels before the base sets the first label and the click handler, so text from a previous
 * use disappears.
 */
using System;
using IxvoNo.DTS.Localization;
using IxvoNo.Utility;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls
{
	public class SimpleButtonTripleValue : SimpleButton
	{
		public Text buttonLabel2;

		public Text buttonLabel3;

		public override void Initialize(Action<ButtonProcessResultCallbacks> onClick)
		{
			SetCustomText(buttonLabel2, string.Empty);
			SetCustomText(buttonLabel3, string.Empty);
			base.Initialize(onClick);
		}

		public override void Initialize(LocalizationKey buttonLabelText, Action<ButtonProcessResultCallbacks> onClick)
		{
			SetCustomText(buttonLabel2, string.Empty);
			SetCustomText(buttonLabel3, string.Empty);
			base.Initialize(buttonLabelText, onClick);
		}

		public override void Initialize(LocalizationKeyKeeper buttonLabelText, Action<ButtonProcessResultCallbacks> onClick)
		{
			SetCustomText(buttonLabel2, string.Empty);
			SetCustomText(buttonLabel3, string.Empty);
			base.Initialize(buttonLabelText, onClick);
		}

		public void Initialize(Action<ButtonProcessResultCallbacks> onClick, bool isEnabled)
		{
			// The explicit state passed in overrides the base, which enables the button only when
			// onClick is non-null.
			Initialize(onClick);
			SetEnabledState(isEnabled);
		}

		public void SetKeyColonKey(LocalizationKeyKeeper textKey1, LocalizationKeyKeeper textKey2)
		{
			// Fills the three labels with a localized text, a literal colon and space, and a
			// second localized text, giving "A: B".
			Localize(buttonLabel1, textKey1);
			SetCustomText(buttonLabel2, ": ");
			Localize(buttonLabel3, textKey2);
		}
	}
}
