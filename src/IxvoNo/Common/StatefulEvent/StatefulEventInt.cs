/*
 * Factory methods build the owner's StatefulEventInt with default or custom equality. The owner
 * calls Set; others read Value or subscribe through IStatefulEvent.
 */
using System;
using System.Collections.Generic;

namespace IxvoNo.Common.StatefulEvent
{
    public static class StatefulEventInt
    {
        public static StatefulEventInt<T> Create<T>(T initial) => new StatefulEventInt<T>(initial, EqualityComparer<T>.Default.Equals);

        public static StatefulEventInt<T> CreateEnum<T>(T initial) where T : struct, Enum => new StatefulEventInt<T>(initial, EqualityComparer<T>.Default.Equals);

        /// <summary>
        /// For example, a tolerance comparer for floats means small changes are neither stored nor
        /// raised.
        /// </summary>
        public static StatefulEventInt<T> CreateCustom<T>(T initial, Func<T, T, bool> equals) => new StatefulEventInt<T>(initial, equals);
    }

    /// <summary>
    /// owner's side of a stateful event: Set raises OnValueChanged only when the value really changes
    /// </summary>
    public class StatefulEventInt<T> : IStatefulEvent<T>
    {
        private readonly Func<T, T, bool> equals;

        public T Value { get; private set; }
        public event Action<T> OnValueChanged;

        public StatefulEventInt(T initial, Func<T, T, bool> equals)
        {
            // The initial value raises no event.
            Value = initial;
            this.equals = equals;
        }

        public void Set(T value)
        {
            if (equals(Value, value))
                return;
            // Stored before raising, so handlers that read Value see the new value. With Value 3,
            // Set(3) does nothing and Set(4) raises with 4.
            Value = value;
            OnValueChanged?.Invoke(value);
        }
    }
}
