/*
 * Restores a session from a saved email and token while logged out. The reply holds only the user
 * and team Guids, so the token passed in is kept and copied into the result.
 */
using IxvoNo.API.Enums;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedOut)]
    public class RELOGIN : BaseMessage<LoginResult>
    {
        //  Parameters
        //
        // eMail:   Same as from LOGIN.
        // token:   The token given on login, passed to RELOGIN.

        public RELOGIN(string eMail, string token)
        {
            request = new Packet(ClientOpCode.RELOGIN, 100)
            .WriteText(eMail)
            .WriteText(token);
            this.token = token;
        }

        protected override void PacketToRX(Packet packet,
            out LoginResult response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
            if (error == ServerError.ERROR_NONE)
            {
                response.userId = packet.ReadGuid();
                response.teamId = packet.ReadGuid();
                // The server does not send the token back, so the value stored by the constructor
                // fills this field; without that assignment it would be null.
                response.token = token;
            }
            else
            {
                response = default(LoginResult);
            }
        }

        private readonly string token;
    }
}
