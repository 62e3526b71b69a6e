/*
 * Sends one document id for deletion, allowed only once logged in. The answer is just an error
 * byte, which settles the promise with Empty or rejects it.
 */
using IxvoNo.API.Enums;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedIn)]
    public class DELETE_DOCUMENT : BaseMessage<Types.Empty>
    {
        //  Parameters
        //
        // documentId: The document to delete, with its revisions.

        public DELETE_DOCUMENT(System.Guid documentId) =>
            request = new Packet(ClientOpCode.DELETE_DOCUMENT, 16)
            .WriteGuid(documentId);

        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            // Nothing follows the error byte, so the Empty result is never filled from the packet.
            error = (ServerError)packet.ReadByte();
        }
    }
}
