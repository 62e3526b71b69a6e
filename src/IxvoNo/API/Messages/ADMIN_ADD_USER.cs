using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    /// <summary>
    /// Sends ADMIN_ADD_USER request to add user.
    /// </summary>
    [AllowInState(ConnectionState.LOGGED_IN_MANAGER)]
    public class ADMIN_ADD_USER : BaseMessage<Empty>
    {
        public ADMIN_ADD_USER(DTS.UserCreationKit user)
        {
            // The field order is fixed: id, name, e-mail, password, language byte, avatar, team.
            // The three GUIDs take 48 bytes, and the rest of the 200 holds the texts and the
            // language.
            this.request = new Packet(ClientOpCode.ADMIN_ADD_USER, 200/* enough to hold actual content with some space for strings to tune */)
                .WriteGuid(user.id)
                .WriteText(user.displayName)
                .WriteText(user.eMail)
                .WriteText(user.password)
                .WriteByte((byte)user.language)
                .WriteGuid(user.avatarId)
                .WriteGuid(user.teamId);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError) packet.ReadByte();
        }
    }
}
