/*
 * Fades its own object in or out according to the server connection state: visible while the state
 * is in statesToEnableObject, otherwise faded to hiddenAlpha. Awake adds a CanvasGroup if there is
 * none, starts it at alpha 0, subscribes to connector state changes and applies the current state;
 * OnDestroy unsubscribes.
 */
using System.Collections.Generic;
using IxvoNo.DTS.Enums;
using IxvoNo.Interfaces;
using UnityEngine;

namespace IxvoNo.uGUIForms
{
    public class ServerStatusObjectSwitcher : MonoBehaviour
    {
        [SerializeField] private List<ConnectionState> statesToEnableObject = new List<ConnectionState>
            {ConnectionState.Connected};
        [SerializeField] private float showHideDuration = 0.5f;
        [SerializeField] private float visibleAlpha = 1;
        [SerializeField] private float hiddenAlpha;
        
        private IServerConnector serverConnector;
        private CanvasGroup canvasGroupOfObject;

        /// <summary>
        /// Replaces the list (keeping the same instance) and the hidden alpha; the current state is
        /// re-applied only if Awake has already fetched the connector.
        /// </summary>
        public void Init(List<ConnectionState> statesToEnableObject, float hiddenAlpha)
        {
            this.statesToEnableObject = statesToEnableObject;
            this.hiddenAlpha = hiddenAlpha;
            
            if(serverConnector != null)
                ConnectionState_OnValueChanged(serverConnector.State.Value);
        }

        private void Awake()
        {
            canvasGroupOfObject = GetComponent<CanvasGroup>();
            if (canvasGroupOfObject == null)
            {
                canvasGroupOfObject = gameObject.AddComponent<CanvasGroup>();
            }

            canvasGroupOfObject.alpha = 0;

            serverConnector = Root.Root.ServerConnector;
            serverConnector.State.OnValueChanged += ConnectionState_OnValueChanged;
            ConnectionState_OnValueChanged(serverConnector.State.Value);
        }

        private void OnDestroy()
        {
            serverConnector.State.OnValueChanged -= ConnectionState_OnValueChanged;
        }

        private void ConnectionState_OnValueChanged(ConnectionState currentState)
        {
            // The object becomes visible on the first matching state; an empty list keeps it
            // hidden.
            foreach (ConnectionState enableState in statesToEnableObject)
            {
                if (enableState == currentState)
                {
                    SetVisual(true);
                    return;
                }
            }

            SetVisual(false);
        }

        private void SetVisual(bool visible)
        {
            // Input is off during the fade, and the object is activated so the fade can be seen.
            canvasGroupOfObject.interactable = false;
            gameObject.SetActive(true);
            Core_old.GetValueAnimator().AnimateAlpha(canvasGroupOfObject, null,
                    visible ? visibleAlpha : hiddenAlpha, showHideDuration)
                .Done(() =>
                {
                    if (this != null)
                    {
                        canvasGroupOfObject.interactable = visible;
                        // After the fade, the object is interactable only if visible, and it is
                        // deactivated only when hidden with hiddenAlpha at most 0.01; with
                        // hiddenAlpha 0.3 it stays active but not interactable.
                        gameObject.SetActive(visible || hiddenAlpha > 0.01f);
                    }
                });
            
        }
    }
}
