using System;

namespace IxvoNo.Common.StatefulEvent
{
    /// <summary>
    /// a value that can be read at any time, with an event raised whenever it changes
    /// </summary>
    public interface IStatefulEvent<T>
    {
        /// <summary>
        /// Readers get no setter; the value changes only on the owner's side.
        /// </summary>
        T Value { get; }
        event Action<T> OnValueChanged;
    }
}
