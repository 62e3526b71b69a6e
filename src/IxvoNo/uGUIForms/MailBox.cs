/*
 * Builds a note-writing popup: a text input whose edits are stored in a local string, a send
 * button that posts that string as a message, and a cancel button that calls onClose. The send
 * handler reads the stored text when clicked, so it sends whatever was last typed. The returned
 * promise is already resolved, because setup waits on nothing.
 */
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.Root;
using IxvoNo.UI.Controls;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.Utility;
using IxvoNo.uGUIForms.Layouts;
using IxvoNo.DTS;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms
{
    public class MailBox : BasePopup<OneColumnPopup>
    {
		public IPromise Initialize(Action<ButtonProcessResultCallbacks> onMessageSend, Action<ButtonProcessResultCallbacks> onClose)
		{
			CreateLayout();

			// Shared by the input callback and the send handler; it stays empty if nothing is
			// typed.
			string messageText = "";

			TitledInput input = InstantiateControl<TitledInput>(Layout.panel.transform);
			input.Initialize((value) =>
			{
				messageText = value;
			}, 
			null,
			null,
			UnityEngine.UI.InputField.ContentType.Standard,
			UnityEngine.TouchScreenKeyboardType.Default
			);
			input.SetLabel(LocalizationKey.LEAVE_A_NOTE_LABEL);
			CenteredButton button = InstantiateControl<CenteredButton>(Layout.panel.transform);
			button.Initialize((ButtonProcessResultCallbacks callbacks) =>
			{
				// The recipient list holds only the current user's id, and each send gets a fresh
				// Guid.
				GuidSerializable ownerId = Root.Root.Profile.CurrentUserInfo.Value.id;

				Root.Root.Data.Messages.Send(Guid.NewGuid(), new Guid[] { ownerId }, messageText);

				onMessageSend(callbacks);
			});
			button.SetLabel(LocalizationKey.SEND_LABEL);
			AddRoundButton<Cancel>(Anchor.LowerLeft, 1).Initialize(onClose);
			return new Deferred().Resolve();
		}
    }
}
