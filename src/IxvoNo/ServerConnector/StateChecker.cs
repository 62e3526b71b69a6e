using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IxvoNo.API;
using IxvoNo.DTS.Enums;

namespace IxvoNo.ServerConnector
{
    /// <summary>
    /// tells whether a message may be sent in a connection state, by the message's [AllowInState] attributes
    /// </summary>
    internal static class StateChecker
    {
        /// <summary>
        /// Filled per message type on its first check; a plain Dictionary with no locking.
        /// </summary>
        private static readonly Dictionary<Type, ConnectionState[]> allowedStates = new Dictionary<Type, ConnectionState[]>();

        public static bool IsAllowed(Type messageType, ConnectionState state)
        {
            ConnectionState[] states;
            if (!allowedStates.TryGetValue(messageType, out states))
            {
                // inherit false: attributes on a base message type do not count. A type with no
                // attribute gets an empty array and is never allowed.
                states = messageType.GetCustomAttributes<AllowInStateAttribute>(false).Select(x => x.state).ToArray();
                allowedStates.Add(messageType, states);
            }
            return Array.IndexOf(states, state) >= 0;
        }
    }
}
