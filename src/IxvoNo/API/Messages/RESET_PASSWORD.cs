using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    /// <summary>
    /// Only allowed while logged out. The five texts go in the order userEMail, sender, subject,
    /// bodyTextBefore, bodyTextAfter, and the reset information sits between the two body parts.
    /// </summary>
    [AllowInState(ConnectionState.loggedOut)]
    public class RESET_PASSWORD : BaseMessage<Types.Empty>
    {
        //  Parameters
        //
        // mail:    Contents (all are text):
        //              userEMail       Email to send reset to.
        //              sender          Email sender.
        //              subject         Email subject.
        //              bodyTextBefore  Email body before the reset information.
        //              bodyTextAfter   Email body after the reset information.

        public RESET_PASSWORD(ResetPasswordMail mail) =>
            request = new Packet(ClientOpCode.RESET_PASSWORD, 50)
            .WriteText(mail.userEMail)
            .WriteText(mail.sender)
            .WriteText(mail.subject)
            .WriteText(mail.bodyTextBefore)
            .WriteText(mail.bodyTextAfter);

        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
