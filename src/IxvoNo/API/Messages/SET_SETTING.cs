using IxvoNo.API.Enums;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    /// <summary>
    /// key and value are written as two texts in that order. The reply is a status byte only.
    /// </summary>
    [AllowInState(ConnectionState.loggedIn)]
    public class SET_SETTING : BaseMessage<Types.Empty>
    {
        //  Parameters
        //
        // key:     Which setting to save
        // value:   Which value to save it as

        public SET_SETTING(string key, string value) =>
            request = new Packet(ClientOpCode.SET_SETTING, 200)
            .WriteText(key)
            .WriteText(value);

        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
