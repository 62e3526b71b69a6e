/*
 * Hosts the popup-layer notifications: one info and one error notification, created in Initialize
 * and anchored at the lower centre, sharing one appearance flag through TryGetLock and
 * ReleaseLock. Initialize must run before any Show call, because the notification fields are null
 * until then. Initialize also subscribes ShowError to the server connector's message exceptions,
 * and OnDestroy unsubscribes it. CheckMailAndShowMessages fetches all inbox message ids, loads
 * each message, shows its text as an info notification and then deletes it.
 */
using System;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.DTS.Localization;
using IxvoNo.uGUIForms.Controls;
using UnityEngine;
using IxvoNo.Data.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Interfaces;
using UnityExtensions.Extensions;
using Object = System.Object;

namespace IxvoNo.uGUIForms
{
    [ResourcesPath("UI/Forms/PopupMessage")]
    public class PopupMessage : Base
    {
        private InfoMessage infoMessage;
        private ErrorMessage errorMessage;
        /// <summary>
        /// Shared by both notifications through the lock delegates; true while one of them holds
        /// it.
        /// </summary>
        private bool lockMessagesAppearance;
        private IServerConnector serverConnector;

        public override UILayers myUILayer
        {
            get { return UILayers.PopupNotifications; }
        }

        public override bool IgnoreHideAllForms
        {
            get { return true; }
        }

        public Common.Promises.IPromise Initialize()
        {
            infoMessage = AddNotification<InfoMessage>();
            errorMessage = AddNotification<ErrorMessage>();

            serverConnector = Root.Root.ServerConnector;
            serverConnector.OnMessageException += ShowError;

            return new Common.Promises.Deferred().Resolve();
        }

        public void CheckMailAndShowMessages()
        {
            // Each id is loaded separately, so messages appear in the order their lookups
            // complete.
            Root.Root.Data.Messages.GetAll(true).Done(ShowMessagesAndDelete);
        }

        private void ShowMessagesAndDelete(Guid[] messageIds)
        {
            foreach (var messageId in messageIds)
            {
                Root.Root.Data.Messages.GetById(messageId).Done(ShowMessageAndDelete);
            }
        }

        private void ShowMessageAndDelete(DTS.Inbox.Message message)
        {
            ShowNotification(message.text);
            // Deletion is requested as soon as Show returns, without waiting for the notification
            // to finish.
            Root.Root.Data.Messages.Delete(message.id);
        }

        public void ShowNotification(string message, params Object[] args)
        {
            infoMessage.Show(message, args);
        }

        public void ShowNotification(LocalizationKey message, params Object[] args)
        {
            infoMessage.Show(message, args);
        }

        public void ShowError(API.Enums.ServerError error)
        {
            errorMessage.Show(error);
        }

        public void ShowError(Exception ex)
        {
            // Disconnect exceptions raise no error popup; every other exception is turned into
            // text and shown.
            if (ex is DisconnectException)
            {
                return;
            }
            
            errorMessage.Show(ex.ExceptionToText());
        }

        public void ShowError(LocalizationKey error, params object[] args)
        {
            errorMessage.Show(error, args);
        }

        private T AddNotification<T>()
            where T : Notification
        {
            T notification = InstantiateControl<T>(Canvas.transform);
            notification.GetComponent<RectTransform>().SetAnchor(Anchor.LowerCenter, Data.Defaults.RoundButtonOffset);
            // Both notifications get the same lock pair, so they compete for one flag.
            notification.Initialize(TryGetLock, ReleaseLock);
            return notification;
        }

        private bool TryGetLock()
        {
            // Only a caller that finds the flag clear gets true and sets the flag; later calls get
            // false until ReleaseLock clears it.
            if (lockMessagesAppearance)
            {
                return false;
            }
            lockMessagesAppearance = true;
            return true;
        }

        private void ReleaseLock()
        {
            lockMessagesAppearance = false;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            // Unsubscribing stops the connector from calling ShowError on a destroyed form.
            serverConnector.OnMessageException -= ShowError;
        }
    }
}
