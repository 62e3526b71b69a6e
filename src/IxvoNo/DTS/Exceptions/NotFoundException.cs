using System;

namespace IxvoNo.DTS.Exceptions
{
    /// <summary>
    /// Shown as IncorrectLoginData. GetRevisionByDocId reads it as "no revision yet".
    /// </summary>
    public class NotFoundException : Exception
    {
        public NotFoundException() { }

        public NotFoundException(string message) : base(message) { }
    }
}
