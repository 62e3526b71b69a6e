/*
 * Logs in again with an existing token instead of a password, sending the e-mail, the token and a
 * second e-mail; on success it builds a LoginResult from the two returned ids plus the token it
 * sent.
 */
using IxvoNo.Common;
using IxvoNo.API.Enums;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.NOT_LOGGED_IN)]
    public class ADMIN_SPY_RELOGIN : BaseMessage<LoginResult>
    {
        /// <summary>
        /// Kept because the success reply carries only the two GUIDs; PacketToRX copies this value
        /// into the result.
        /// </summary>
        readonly string token;

        public ADMIN_SPY_RELOGIN(string eMail, string token, string spyEMail)
        {
            this.request = new Packet(ClientOpCode.ADMIN_SPY_RELOGIN, 100 /* misc guesses that usually takes 100 bytes of data to send email token and spy email */)
                .WriteText(eMail)
                .WriteText(token)
                .WriteText(spyEMail);
            this.token = token;
        }
        protected override void PacketToRX(Packet packet, out LoginResult response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
            // On a non-OK error no GUIDs are read and the result is default, so the stored token
            // is not returned either.
            if (error == ServerError.OK)
            {
                response.userId = packet.ReadGuid();
                response.teamId = packet.ReadGuid();
                response.token = token;
            }
            else
            {
                response = default;
            }
        }
    }
}
