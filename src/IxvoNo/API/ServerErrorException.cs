using System;
using IxvoNo.API.Enums;

namespace IxvoNo.API
{
    /// <summary>
    /// the server answered with an error code that has no exception of its own
    /// </summary>
    public class ServerErrorException : Exception
    {
        /// <summary>
        /// The code that caused this, also shown in the message text.
        /// </summary>
        public readonly ServerError Error;

        public ServerErrorException(ServerError error) : base($"server error {error}")
        {
            Error = error;
        }
    }
}
