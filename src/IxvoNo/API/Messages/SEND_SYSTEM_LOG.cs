/*
 * Mails log files to the given recipients. Each FileWrapper in the mail becomes an Attachment
 * through Array.ConvertAll, and that array follows the four text fields in the request.
 */
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.Common;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using System;

namespace IxvoNo.API.Messages
{
    /// <summary>
    /// Allowed in all three connection states, so logs can be sent even before the handshake or
    /// login.
    /// </summary>
    [AllowInState(ConnectionState.noConnection)]
    [AllowInState(ConnectionState.loggedOut)]
    [AllowInState(ConnectionState.loggedIn)]
    public class SEND_SYSTEM_LOG : BaseMessage<Types.Empty>
    {
        //  Parameters
        //
        // mail: Contents (including)
        //              sender, subject, bodyText   Standard mail info
        //              recipients                  Recipients of the log mail
        //              attachments                 Log files to attach

        public SEND_SYSTEM_LOG(SystemLogMail mail) =>
            request = new Packet(ClientOpCode.SEND_SYSTEM_LOG, 0x10000)
            .WriteText(mail.sender)
            .WriteText(mail.subject)
            .WriteText(mail.bodyText)
            .WriteText(mail.recipients)
            .WriteArray(Array.ConvertAll(mail.attachments, (FileWrapper f) => new Attachment(f)));

        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }

        /// <summary>
        /// Marked for deferred sending, as are the document, image and new-client uploads.
        /// </summary>
        public override bool AllowDeferredSending => true;
    }
}
