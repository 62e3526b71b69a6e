/*
 * Sends a manager-only request editing a user's id, display name, e-mail, avatar and, optionally,
 * password, and reads back a one-byte error code.
 */
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    /// <summary>
    /// request edit user.
    /// </summary>
    [AllowInState(ConnectionState.LOGGED_IN_MANAGER)]
    public class ADMIN_EDIT_USER : BaseMessage<Empty>
    {
        public ADMIN_EDIT_USER(UserEditingKit user)
        {
            // newPassword is written every time; the passwordChanged flag ahead of it is what
            // tells the receiver whether to apply it, so the two must stay in this order.
            this.request = new Packet(ClientOpCode.ADMIN_EDIT_USER, 200/* heh */)
                .WriteGuid(user.id)
                .WriteText(user.displayName)
                .WriteText(user.eMail)
                .WriteGuid(user.avatarId)
                .WriteBoolean(user.passwordChanged)
                .WriteText(user.newPassword);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError) packet.ReadByte();
        }
    }
}
