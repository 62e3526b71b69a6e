using System;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.Configuration;
using UnityEngine.EventSystems;

namespace IxvoNo.Interfaces
{
    /// <summary>
    /// keyboard commands, modes and axes as InputConfig binds them; silent while a text input has the focus
    /// </summary>
    public interface IInputManager
    {
        /// <summary>
        /// Raised once for each command as InputConfig binds it, and never while a text input has
        /// the focus.
        /// </summary>
        event Action<InputConfig.Command> OnCommand;

        void Init(InputConfig config, IClipboard clipboard, EventSystem eventSystem);

        /// <summary>
        /// A mode's on or off state; listeners hear each change.
        /// </summary>
        IStatefulEvent<bool> GetMode(InputConfig.Mode mode);

        /// <summary>
        /// -1, 0 or +1
        /// </summary>
        IStatefulEvent<sbyte> GetAxis(InputConfig.Axis axis);
    }
}
