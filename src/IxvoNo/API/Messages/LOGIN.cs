/*
 * Authenticates with email and password while logged out. A successful reply carries the user
 * Guid, the team Guid and a session token text, read in that order into LoginResult.
 */
using IxvoNo.API.Enums;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedOut)]
    public class LOGIN : BaseMessage<LoginResult>
    {
        //  Parameters
        //
        // eMail:       email to check
        // password:    password

        public LOGIN(string eMail, string password) =>
            // 50 + 50 = 100
            request = new Packet(ClientOpCode.LOGIN, 100)
            .WriteText(eMail)
            .WriteText(password);

        protected override void PacketToRX(Packet packet,
            out LoginResult response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
            if (error == ServerError.ERROR_NONE)
            {
                response.userId = packet.ReadGuid();
                response.teamId = packet.ReadGuid();
                // The token is the only text field and comes last; RELOGIN takes it as its second
                // argument.
                response.token = packet.ReadText();
            }
            else
            {
                response = default(LoginResult);
            }
        }
    }
}
