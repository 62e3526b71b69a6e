/*
 * Deletes one inbox message by its id for a logged-in user. The request body is the single Guid,
 * and the answer is only the error byte.
 */
using IxvoNo.API.Enums;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedIn)]
    public class DELETE_MESSAGE : BaseMessage<Types.Empty>
    {
        //  Parameters
        //
        // messageId: The message to delete from the inbox.

        public DELETE_MESSAGE(System.Guid messageId) =>
            request = new Packet(ClientOpCode.DELETE_MESSAGE, 16)
            .WriteGuid(messageId);

        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            // Only the error byte is read, since success carries nothing more.
            error = (ServerError)packet.ReadByte();
        }
    }
}
