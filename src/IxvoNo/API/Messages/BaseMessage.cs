using System;
using IxvoNo.Common.Stream;

namespace IxvoNo.API.Messages
{
    /// <summary>
    /// one request to the server and the claim of its answer
    /// </summary>
    public abstract class BaseMessage
    {
        /// <summary>
        /// Each constructor sets this, and Request exposes it as a Packet.
        /// </summary>
        protected RawStream request;

        /// <summary>
        /// The cast throws if request holds a stream that is not a Packet.
        /// </summary>
        public Packet Request => (Packet)request;

        public virtual bool AllowDeferredSending => false;

        /// <summary>
        /// raised when the answer can't be had for a reason other than the server's error code
        /// </summary>
        public event Action<Exception> OnException;

        /// <summary>
        /// the message is queued to be sent later: it counts as done
        /// </summary>
        public abstract void ClaimResponse();

        public abstract void ClaimResponse(Exception ex);

        public abstract void ClaimResponse(Packet response);

        protected void RaiseException(Exception ex) => OnException?.Invoke(ex);
    }
}
