/*
 * Saves one shared setting as a key text followed by a value text. Unlike the user and team
 * metadata setters, no user or team Guid is sent, and the reply is only an error byte.
 */
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedIn)]
    public class SET_SHARED_SETTING : BaseMessage<Types.Empty>
    {
        // Parameters
        //
        // key, value:  Shared setting to save

        public SET_SHARED_SETTING(string key, string value) =>
            request = new Packet(ClientOpCode.SET_SHARED_SETTING, 200)
            .WriteText(key)
            .WriteText(value);

        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
