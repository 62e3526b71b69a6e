/*
 * Deletes one private setting chosen by its text key, logged in only. The server replies with just
 * an error byte, mapped to success or an exception.
 */
using IxvoNo.API.Enums;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedIn)]
    public class DELETE_SETTING : BaseMessage<Types.Empty>
    {
        //  Parameters
        //
        // key: Which setting to delete.

        public DELETE_SETTING(string key) =>
            request = new Packet(ClientOpCode.DELETE_SETTING, 100)
            .WriteText(key);

        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            // The answer holds only the error byte, so Empty is the result on success.
            error = (ServerError)packet.ReadByte();
        }
    }
}
