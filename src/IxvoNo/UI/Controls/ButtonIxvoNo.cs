/*
 * Wraps a Unity Button so that each press is reported to the handler only once until the handler
 * signals it is done.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using IxvoNo.Utility;
using IxvoNo.uGUIForms;

namespace IxvoNo.UI.Controls {
    
    public abstract class ButtonIxvoNo : Base {
        [SerializeField] private Button button;

        public static ButtonIxvoNo CreateRestartFloat(Transform parent, Anchor anchor) {
            return Create<ButtonIxvoNoRestartFloat>(parent, anchor);
        }

        public ButtonIxvoNo Initialize(Action<ButtonProcessResultCallbacks> onButtonPressed) {
            bool sendPressSignals = true;

            // The flag turns false on a press and back to true only when the lambda given to
            // ButtonProcessResultCallbacks runs, so clicks made during processing are ignored.
            button.onClick.AddListener(() => {
                if (sendPressSignals && onButtonPressed != null) {
                    sendPressSignals = false;

                    var callbacks = new ButtonProcessResultCallbacks(() => {
                        sendPressSignals = true;
                    });

                    onButtonPressed(callbacks);
                }
            });

            return this;
        }

        public override void ResetControl() {
            button.onClick.RemoveAllListeners();
        }
    }
}
