/*
 * Removes one shared setting, named by a text key, for a logged-in user. The request carries only
 * the key, and the reply only an error code.
 */
using IxvoNo.API.Enums;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedIn)]
    public class DELETE_SHARED_SETTING : BaseMessage<Types.Empty>
    {
        //  Parameters
        //
        // key: Which shared setting to delete.

        public DELETE_SHARED_SETTING(string key) =>
            request = new Packet(ClientOpCode.DELETE_SHARED_SETTING, 100)
            .WriteText(key);

        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            // No payload follows the error byte in this answer, so nothing else is read.
            error = (ServerError)packet.ReadByte();
        }
    }
}
