using IxvoNo.API.Enums;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    /// <summary>
    /// The pack id comes before the key, matching the parameters. Both are texts, so nothing on the
    /// wire tells them apart if they are swapped.
    /// </summary>
    [AllowInState(ConnectionState.loggedIn)]
    public class DELETE_TRANSLATION : BaseMessage<Types.Empty>
    {
        //  Parameters
        //
        // languagePackId: The language pack to delete from.
        // key:            Key to delete from the dictionary.

        public DELETE_TRANSLATION(string languagePackId, string key) =>
            request = new Packet(ClientOpCode.DELETE_TRANSLATION, 100)
            .WriteText(languagePackId)
            .WriteText(key);

        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
