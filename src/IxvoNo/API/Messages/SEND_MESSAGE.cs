using IxvoNo.API.Enums;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    /// <summary>
    /// Recipients are written as one Guid array between the message id and the text, so a single
    /// send reaches all of them.
    /// </summary>
    [AllowInState(ConnectionState.loggedIn)]
    public class SEND_MESSAGE : BaseMessage<Types.Empty>
    {
        //  Parameters
        //
        // messageId:   UUID of the message.
        // recipients:  Users to send the message to
        // text:        Text content of message.

        public SEND_MESSAGE(System.Guid messageId, System.Guid[] recipients, string text) =>
            // 1024
            request = new Packet(ClientOpCode.SEND_MESSAGE, 1024)
            .WriteGuid(messageId)
            .WriteGuidArray(recipients)
            .WriteText(text);

        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
