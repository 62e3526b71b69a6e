/*
 * Defines a ScriptableObject asset that binds keys to actions through three serialized lists:
 * commands with a hold key and a press key, modifier modes with one key, and axes with a positive
 * and a negative key. Each action enum is byte-backed and declares alias names that share a value
 * with a base member. A binding stored for the base value therefore also matches every alias.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;


namespace IxvoNo.Configuration
{
    public class InputConfig : ScriptableObject
    {
        /// <summary>
        /// Binds one Command to a pair of keys, one held and one pressed.
        /// </summary>
        [System.Serializable]
        public struct KeyCommand
        {
            public Command command;
            public KeyCode holdKey;
            public KeyCode pressKey;
        }

        [System.Serializable]
        public struct KeyMode
        {
            public Mode mode;
            public KeyCode key;
        }

        [System.Serializable]
        public struct KeyAxis
        {
            public Axis axis;
            public KeyCode positiveKey;
            public KeyCode negativeKey;
        }
        

        /// <summary>
        /// Aliases share values, for example DeleteSelection equals Delete (230) and
        /// DuplicateAndEdit equals CopyToClipboard (10), so they compare equal, serialize
        /// identically, and cannot both appear as cases in one switch.
        /// </summary>
        public enum Command : byte
        {
            CopyToClipboard = 10,
            PasteFromClipboard = 11,
            SelectAll = 30,
            GroupUngroup = 35,
            Undo = 170,
            CameraSwitch = 200,
            Delete = 230,
            ToggleControls = 240,
            DeleteSelection = Delete,
            DuplicateAndEdit = CopyToClipboard,
            PasteAndEdit = PasteFromClipboard
        }

        /// <summary>
        /// Only three distinct values exist. For example, DuplicateOnDrag and ScaleOppositeSide are
        /// both Alt (2), so one KeyMode entry for Alt answers either name.
        /// </summary>
        public enum Mode : byte
        {
            Control = 1,
            Alt = 2,
            Shift = 3,
            SelectAdditive = Control,
            Continuous = Control,
            DuplicateOnDrag = Alt,
            ScaleOppositeSide = Alt,
            GetFixedRoom = Shift,
            KeepVerticalOrHorizontalUpdate = Shift
        }

        /// <summary>
        /// Values step by two (10, 12, 14), and each Navigate name aliases the matching Axis value.
        /// </summary>
        public enum Axis : byte
        {
            AxisX = 10,
            AxisY = 12,
            AxisZ = 14,
            NavigateX = AxisX,
            NavigateY = AxisY,
            NavigateZ = AxisZ
        }

        /// <summary>
        /// Lets assets saved under the old field name keyCombinations still load their bindings
        /// into this list.
        /// </summary>
        [FormerlySerializedAs("keyCombinations")]
        public List<KeyCommand> keyCommands = null;
        public List<KeyMode> keyModes = null;
        public List<KeyAxis> keyAxes = null;
        /// <summary>
        /// This default 2 applies only until a serialized asset supplies its own value.
        /// </summary>
        public float horizontalNavigationPriority = 2;
        
    }
}
