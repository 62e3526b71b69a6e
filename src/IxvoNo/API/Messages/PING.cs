using IxvoNo.API.Enums;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    /// <summary>
    /// Sent periodically to the server by the client to confirm that the network link is active.
    /// </summary>

    [AllowInState(ConnectionState.loggedOut)]
    [AllowInState(ConnectionState.loggedIn)]
    public class PING : BaseMessage<PING.RX>
    {
        public PING() => request = new Packet(ClientOpCode.PING, 0);

        protected override void PacketToRX(Packet packet,
            out RX response, out ServerError error)
        {
            // This reply has no status byte. The error is always ERROR_NONE and the first byte is
            // the new-mail flag.
            error = ServerError.ERROR_NONE;
            response.NewMailFlag = packet.ReadBoolean();
        }

        public struct RX
        {
            /// <summary>
            /// "New mail" flag.
            /// </summary>
            public bool NewMailFlag;
        }
    }
}
