/*
 * Stores a user's language choice. The request holds the 16-byte user Guid and one byte for the
 * language, which matches the 1 + 16 sizing, and the reply is only an error byte.
 */
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedIn)]
    public class SAVE_USER_LANGUAGE : BaseMessage<Types.Empty>
    {
        // Parameters
        //
        // userid, language:    Save the given language for the given user.

        public SAVE_USER_LANGUAGE(System.Guid userId, Language language) =>
            request = new Packet(ClientOpCode.SAVE_USER_LANGUAGE, 1 + 16)
            .WriteGuid(userId)
            .WriteByte((byte)language);

        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
