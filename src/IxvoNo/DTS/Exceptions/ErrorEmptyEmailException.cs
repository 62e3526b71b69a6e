/*
 * Failure for an empty email; ExceptionsLocalizator maps it to ErrorEmptyEmail.
 */
using System;

namespace IxvoNo.DTS.Exceptions
{
    public class ErrorEmptyEmailException : Exception
    {
        public ErrorEmptyEmailException() { }

        public ErrorEmptyEmailException(string message) : base(message) { }
    }
}
