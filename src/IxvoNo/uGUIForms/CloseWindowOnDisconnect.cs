/*
 * Hides the Base form on the same object when the server connector's state becomes Disconnected.
 * It listens only after Init is called, and the initialized flag makes OnDestroy unsubscribe only
 * when Init has subscribed.
 */
using IxvoNo.DTS.Enums;
using IxvoNo.Root;
using UnityEngine;

namespace IxvoNo.uGUIForms
{
    /// <summary>
    /// hides the form it sits on when the connection to the server is lost
    /// </summary>
    public class CloseWindowOnDisconnect : MonoBehaviour
    {
        private bool initialized;

        public void Init()
        {
            initialized = true;
            Root.Root.ServerConnector.State.OnValueChanged += State_OnValueChanged;
        }

        private void OnDestroy()
        {
            if (initialized)
                Root.Root.ServerConnector.State.OnValueChanged -= State_OnValueChanged;
        }

        private void State_OnValueChanged(ConnectionState state)
        {
            if (state != ConnectionState.Disconnected)
                return;

            Base form = GetComponent<Base>();
            if (form)
                form.Hide();
        }
    }
}
