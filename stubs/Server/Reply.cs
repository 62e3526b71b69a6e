// Stands in for the IxvoNo server: the answer to one request, an error code and, on success, the payload after it.
using System;
using IxvoNo.API.Enums;
using IxvoNo.Common.Stream;

namespace IxvoNo.Server
{
    public class Reply
    {
        public readonly ServerError Error;
        /// <summary>Writes the fields that follow the error byte; null for none.</summary>
        public readonly Action<RawStream> Payload;

        private Reply(ServerError error, Action<RawStream> payload)
        {
            Error = error;
            Payload = payload;
        }

        public static readonly Reply Ok = new Reply(ServerError.ERROR_NONE, null);

        public static Reply With(Action<RawStream> payload)
        {
            return new Reply(ServerError.ERROR_NONE, payload);
        }

        public static Reply Fail(ServerError error)
        {
            return new Reply(error, null);
        }

        /// <summary>An error code followed by a payload (only INIT_2's version mismatch has one).</summary>
        public static Reply FailWith(ServerError error, Action<RawStream> payload)
        {
            return new Reply(error, payload);
        }
    }
}
