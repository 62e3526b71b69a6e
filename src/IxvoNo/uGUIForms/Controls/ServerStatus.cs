/*
 * Shows the server connection state as a fading overlay with a localized message and a busy
 * spinner, following the connector's state from Awake until the object is destroyed. Failed shows
 * the overlay without a spinner, Working and Connecting show it with one, and NotConnected hides
 * it. Connected hides it only when considerGuestAsOnline is true. Clicking while Failed shows
 * Working at once, blocks state updates for a minimum time, and starts a reconnect. After that
 * wait it shows whatever state the connector reports.
 */
using System;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Common.Timers;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.Interfaces;
using IxvoNo.Root;
using IxvoNo.Utility;
using TMPro;
using UnityEngine;

namespace IxvoNo.uGUIForms.Controls
{
    [ResourcesPath("UI/Controls/ServerStatus")]
    public class ServerStatus : RoundButton
    {
        [SerializeField]
        private float showHideDuration = 0.5f;

        /// <summary>
        /// Minimum time the Working feedback stays visible after a retry click, waited with
        /// Timers.WaitUnscaled.
        /// </summary>
        [SerializeField]
        private float feedbackToClickMinTime = 0.75f;

        [SerializeField]
        private CanvasGroup canvasGroup;

        [SerializeField]
        private TextMeshProUGUI connectionStateText;

        private IServerConnector serverConnector;

        /// <summary>
        /// While true, incoming state changes are dropped. The timer callback clears the flag and
        /// then applies the connector's current state, so the latest state is still shown.
        /// </summary>
        private bool statusUpdateLocked;

        private bool considerGuestAsOnline;

        private void Awake()
        {
            // Starts hidden, then applies the current state right away so the overlay matches it
            // before any change event arrives.
            canvasGroup.alpha = 0f;
            serverConnector = Root.Root.ServerConnector;
            serverConnector.State.OnValueChanged += ConnectionState_OnValueChanged;
            ConnectionState_OnValueChanged(serverConnector.State.Value);
        }

        private void OnDestroy()
        {
            serverConnector.State.OnValueChanged -= ConnectionState_OnValueChanged;
        }

        /// <summary>
        /// Hidden behind the parameterless Initialize; the error-level Obsolete attribute makes any
        /// call to this overload fail to compile.
        /// </summary>
        [Obsolete("use parameterless Initialize() method", true)]
        public new void Initialize(Action<ButtonProcessResultCallbacks> onClick)
        {
            throw new NotSupportedException("use parameterless Initialize() method");
        }

        public void Initialize(bool considerGuestAsOnline = true)
        {
            this.considerGuestAsOnline = considerGuestAsOnline;
            base.Initialize(delegate (ButtonProcessResultCallbacks callbacks) {
                callbacks.ProcessedAndReturnToThisForm();
                if (serverConnector.State.Value == ConnectionState.Failed)
                {
                    // Working must be shown before the lock is set, because once
                    // statusUpdateLocked is true this call would be dropped.
                    ConnectionState_OnValueChanged(ConnectionState.Working);
                    statusUpdateLocked = true;
                    Timers.WaitUnscaled(feedbackToClickMinTime).Done(delegate {
                        statusUpdateLocked = false;
                        ConnectionState_OnValueChanged(serverConnector.State.Value);
                    });
                    Root.Root.ServerConnector.TryConnect();
                }
            });
            ConnectionState_OnValueChanged(serverConnector.State.Value);
        }

        private void ConnectionState_OnValueChanged(ConnectionState state)
        {
            if (statusUpdateLocked)
            {
                return;
            }
            switch (state)
            {
                case (ConnectionState.Failed):
                    SetVisual(true, false, LocalizationKey.LossOfInternetConnection);
                    break;
                case (ConnectionState.Working):
                    SetVisual(true, true, LocalizationKey._153);
                    break;
                case (ConnectionState.Connecting):
                    SetVisual(true, true, LocalizationKey._154);
                    break;
                case (ConnectionState.Connected):
                    // When the flag is false, a Connected state keeps the overlay visible with a
                    // spinner instead of hiding it.
                    if (considerGuestAsOnline)
                    {
                        SetVisual(false, false, LocalizationKey._155);
                    }
                    else
                    {
                        SetVisual(true, true, LocalizationKey._155);
                    }
                    break;
                case (ConnectionState.NotConnected):
                    SetVisual(false, false, LocalizationKey.UnableToConnect);
                    break;
            }
        }

        private void SetVisual(bool visible, bool showBusyAnimation, LocalizationKey key)
        {
            connectionStateText.text = Core_old.GetLocalization().Localize(key);
            IsBusy = showBusyAnimation;
            // Alpha fades over showHideDuration, while interactable and blocksRaycasts switch at
            // once, so a hidden overlay stops taking clicks before its fade ends.
            Core_old.GetValueAnimator().AnimateAlpha(canvasGroup, null, (visible ? 1f : 0f), showHideDuration);
            canvasGroup.interactable = visible;
            canvasGroup.blocksRaycasts = visible;
        }
    }
}
