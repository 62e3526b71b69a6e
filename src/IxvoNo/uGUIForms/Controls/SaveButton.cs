/*
 * Save button whose busy state is also kept in a static flag, so a newly initialized save button
 * picks up a spinner left running by another.
 */
using System;
using IxvoNo.Utility;

namespace IxvoNo.uGUIForms.Controls
{
	public class SaveButton : RoundButton
	{
		public static bool IsBusyPersistent { get; set; }

		public override void Initialize(Action<ButtonProcessResultCallbacks> onClick)
		{
			base.Initialize(onClick);
			IsBusy = IsBusyPersistent;
		}
		public override bool IsBusy { set { IsBusyPersistent = value; base.IsBusy = value; } }
	}
}
