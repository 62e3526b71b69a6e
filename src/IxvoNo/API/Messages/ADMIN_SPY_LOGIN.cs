/*
 * Logs in from the not-logged-in state by sending an e-mail, a password and a second e-mail as
 * three text fields; on success it decodes the user id, team id and token into a LoginResult.
 */
using IxvoNo.Common;
using IxvoNo.API.Enums;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.NOT_LOGGED_IN)]
    public class ADMIN_SPY_LOGIN : BaseMessage<LoginResult>
    {
        public ADMIN_SPY_LOGIN(string eMail, string password, string spyEMail)
        {
            this.request = new Packet(ClientOpCode.ADMIN_SPY_LOGIN, 200/* misc guesses that usually takes 200 bytes of data to send email passwords and server addr */)
                .WriteText(eMail)
                .WriteText(password)
                .WriteText(spyEMail);
        }
        protected override void PacketToRX(Packet packet, out LoginResult response, out ServerError error)
        {
            error = (ServerError) packet.ReadByte();
            // Payload fields follow the status byte only when it is OK; on any other error nothing
            // more is read and the result is the default value.
            if (error == ServerError.OK)
            {
                response.userId = packet.ReadGuid();
                response.teamId = packet.ReadGuid();
                // Here the token comes from the server, unlike the relogin message, which reuses
                // the token it sent.
                response.token = packet.ReadText();
            }
            else
            {
                response = default;
            }
        }
    }
}
