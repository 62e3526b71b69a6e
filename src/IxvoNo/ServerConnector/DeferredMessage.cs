/*
 * Wraps raw stored request bytes as a message that may be sent only while Connected and is never
 * deferred again, which is how queued data is replayed.
 */
using IxvoNo.API;
using IxvoNo.API.Messages;
using IxvoNo.API.Types;
using IxvoNo.DTS.Enums;

namespace IxvoNo.ServerConnector
{
    [AllowInState(ConnectionState.Connected)]
    public class DeferredMessage : BaseMessage<Empty>
    {
        public override bool AllowDeferredSending
        {
            get { return false; }
        }

        public DeferredMessage(byte[] messageBody)
        {
            request = new Packet(messageBody);
        }
    }
}
