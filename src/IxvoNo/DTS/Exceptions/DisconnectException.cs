/*
 * Failure from a lost connection, shown as loss of internet connection.
 */
using System;

namespace IxvoNo.DTS.Exceptions
{
    public class DisconnectException : Exception
    {
        public DisconnectException() { }

        public DisconnectException(string message) : base(message) { }
    }
}
