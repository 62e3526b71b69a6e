/*
 * Shows a localized message formatted with args and a single OK button that calls onOK. It also
 * logs the key, and the returned promise is already resolved.
 */
using IxvoNo.API.Enums;
using IxvoNo.Common.Promises;
using IxvoNo.DTS.Localization;
using IxvoNo.Root;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.Utility;
using System;
using UnityEngine;

namespace IxvoNo.uGUIForms
{
	public class MessageOK : MessageBase
	{
		public IPromise Initialize(LocalizationKey text, Action<ButtonProcessResultCallbacks> onOK, params object[]args)
		{
			Debug.Log($"message (OK): {text}");

			InitializeNew(text, args);

			var okButton = InstantiateControl<DottedButton>(Layout.panel.transform);
			okButton.Initialize(onOK);
			okButton.SetLabel(LocalizationKey.OK);

			return new Deferred().Resolve();
		}
	}
}
