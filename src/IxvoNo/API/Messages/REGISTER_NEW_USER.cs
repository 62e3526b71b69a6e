using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    /// <summary>
    /// Only allowed while logged out. The language is written as a single byte between password and
    /// avatarId, so only values 0–255 arrive unchanged.
    /// </summary>
    [AllowInState(ConnectionState.loggedOut)]
    public class REGISTER_NEW_USER : BaseMessage<Types.Empty>
    {
        //  Parameters
        //
        // user: Consists of:
        //      id              Client created UUID
        //      displayName     Name displayed for the user
        //      eMail           Email
        //      password        Password
        //      language        Language of the user
        //      avatarId        Profile picture
        //      teamId          Team the user is to become a part of

        public REGISTER_NEW_USER(UserCreationKit user) =>
            request = new Packet(ClientOpCode.REGISTER_NEW_USER, 200)
            .WriteGuid(user.id)
            .WriteText(user.displayName)
            .WriteText(user.eMail)
            .WriteText(user.password)
            .WriteByte((byte)user.language)
            .WriteGuid(user.avatarId)
            .WriteGuid(user.teamId);

        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
