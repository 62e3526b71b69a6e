/*
 * Fixed "add new" tile for an editable list. Each click disables the whole list and passes the
 * handler a fresh callbacks object whose action re-enables it. With no handler, no listener is
 * attached. ResetControl removes all listeners before the tile is reused.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using IxvoNo.Data;
using IxvoNo.Data.Enums;
using IxvoNo.Utility;

namespace IxvoNo.uGUIForms.Controls
{
	public abstract class NewEditableListElement : Base
	{
		public Button button;
		
		protected override Text MainTextLabel => null;

		public void Initialize<ET>(
			EditableList<ET> baseList,
			Action<ButtonProcessResultCallbacks> onClick = null) where ET : EditableListElement<ET>
		{
			if (onClick != null)
			{
				button.onClick.AddListener(() =>
				{
					baseList.SetInteractable(false);
					onClick(new ButtonProcessResultCallbacks(() => { baseList.SetInteractable(true); }));
				});
			}
		}

		public override void ResetControl()
		{
			button.onClick.RemoveAllListeners();
		}
	}
}
