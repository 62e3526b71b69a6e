/*
 * Failure for something that already exists; the UI shows it as a taken name.
 */
using System;

namespace IxvoNo.DTS.Exceptions
{
    public class AlreadyExistsException : Exception
    {
        public AlreadyExistsException() { }

        public AlreadyExistsException(string message) : base(message) { }
    }
}
