/*
 * Each frame, Update reads the bindings of the InputConfig passed to Init. Held mode keys become
 * bool states, and positive and negative axis keys become -1, 0 or +1. Hold+press pairs raise
 * OnCommand. GetMode and GetAxis create a state on first request, so listeners can subscribe
 * before any key is pressed. Before Init, Update does nothing.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.Configuration;
using IxvoNo.Interfaces;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace IxvoNo.InputManager
{
    /// <summary>
    /// polls the keys that InputConfig binds each frame: commands (hold key + press key), modes (held keys) and axes
    /// (positive/negative keys); nothing is reported while a text input has the focus
    /// </summary>
    public class InputManager : MonoBehaviour, IInputManager
    {
        /// <summary>
        /// The empty delegate lets OnCommand be invoked with no subscriber and no null check.
        /// </summary>
        public event Action<InputConfig.Command> OnCommand = delegate { };

        private InputConfig config;
        private EventSystem eventSystem;
        private readonly Dictionary<InputConfig.Mode, StatefulEventInt<bool>> modes = new Dictionary<InputConfig.Mode, StatefulEventInt<bool>>();
        private readonly Dictionary<InputConfig.Axis, StatefulEventInt<sbyte>> axes = new Dictionary<InputConfig.Axis, StatefulEventInt<sbyte>>();

        public void Init(InputConfig config, IClipboard clipboard, EventSystem eventSystem)
        {
            this.config = config;
            this.eventSystem = eventSystem;
        }

        public IStatefulEvent<bool> GetMode(InputConfig.Mode mode)
        {
            // A state is created on first request with a value of false, and later calls return
            // that same instance.
            if (!modes.TryGetValue(mode, out var state))
                modes.Add(mode, state = StatefulEventInt.Create(false));
            return state;
        }

        public IStatefulEvent<sbyte> GetAxis(InputConfig.Axis axis)
        {
            if (!axes.TryGetValue(axis, out var state))
                axes.Add(axis, state = StatefulEventInt.Create((sbyte)0));
            return state;
        }

        private void Update()
        {
            if (config == null)
                return;

            bool typing = TextInputHasFocus();

            if (config.keyModes != null)
                foreach (var keyMode in config.keyModes)
                    ((StatefulEventInt<bool>)GetMode(keyMode.mode)).Set(!typing && Input.GetKey(keyMode.key));

            if (config.keyAxes != null)
                foreach (var keyAxis in config.keyAxes)
                {
                    // Both keys held give +1 - 1 = 0; only the negative key gives -1.
                    sbyte value = 0;
                    if (!typing && Input.GetKey(keyAxis.positiveKey)) value++;
                    if (!typing && Input.GetKey(keyAxis.negativeKey)) value--;
                    ((StatefulEventInt<sbyte>)GetAxis(keyAxis.axis)).Set(value);
                }

            // This return comes after the mode and axis updates, so those still drop to off while
            // a text input is focused. Commands are skipped outright.
            if (typing || config.keyCommands == null)
                return;

            foreach (var keyCommand in config.keyCommands)
            {
                // A holdKey of KeyCode.None needs no modifier. GetKeyDown is true only in the
                // frame the key goes down, so holding it fires once.
                bool held = keyCommand.holdKey == KeyCode.None || Input.GetKey(keyCommand.holdKey);
                if (held && Input.GetKeyDown(keyCommand.pressKey))
                    OnCommand(keyCommand.command);
            }
        }

        private bool TextInputHasFocus()
        {
            // Unity's implicit bool check treats destroyed objects as null.
            var selected = eventSystem ? eventSystem.currentSelectedGameObject : null;
            if (!selected)
                return false;
            // GetComponent finds subclasses too, so a focused NumericInputField also counts as
            // typing.
            var inputField = selected.GetComponent<InputField>();
            return inputField && inputField.isFocused;
        }
    }
}
