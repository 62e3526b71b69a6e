using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    /// <summary>
    /// Needs a login, although GET_TRANSLATIONS also works logged out. The texts go as
    /// languagePackId, key, value.
    /// </summary>
    [AllowInState(ConnectionState.loggedIn)]
    public class SET_TRANSLATION : BaseMessage<Types.Empty>
    {
        //  Parameters
        //
        // languagePackId:  The language pack to save to.
        // key, value:      Key and value to save to dictionary.

        public SET_TRANSLATION(string languagePackId, string key, string value) =>
            request = new Packet(ClientOpCode.SET_TRANSLATION, 200)
            .WriteText(languagePackId)
            .WriteText(key)
            .WriteText(value);

        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
