/*
 * Ends the logged-in session with an opcode-only request; the reply is just an error byte, and no
 * response data is read.
 */
using IxvoNo.API.Enums;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedIn)]
    public class LOGOUT : BaseMessage<Types.Empty>
    {
        public LOGOUT() => request = new Packet(ClientOpCode.LOGOUT, 0);

        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
