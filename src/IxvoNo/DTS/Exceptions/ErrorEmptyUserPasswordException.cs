/*
 * Failure for an empty user password; ExceptionsLocalizator gives it its own text key.
 */
using System;

namespace IxvoNo.DTS.Exceptions
{
    public class ErrorEmptyUserPasswordException : Exception
    {
        public ErrorEmptyUserPasswordException() { }

        public ErrorEmptyUserPasswordException(string message) : base(message) { }
    }
}
