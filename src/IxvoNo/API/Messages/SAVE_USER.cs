using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    /// <summary>
    /// newPassword is written even when passwordChanged is false, so the layout is the same either
    /// way. The flag says whether the password is used.
    /// </summary>
    [AllowInState(ConnectionState.loggedIn)]
    public class SAVE_USER : BaseMessage<Types.Empty>
    {
        //  Parameters
        //
        // user: Contents:
        //      id              User to save
        //      displayName     New display name
        //      eMail           New email
        //      avatarId        New avatar
        //      passwordChanged Whether a new password is sent
        //      newPassword     New password

        public SAVE_USER(UserEditingKit user) =>
            request = new Packet(ClientOpCode.SAVE_USER, 200)
            .WriteGuid(user.id)
            .WriteText(user.displayName)
            .WriteText(user.eMail)
            .WriteGuid(user.avatarId)
            .WriteBoolean(user.passwordChanged)
            .WriteText(user.newPassword);

        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
