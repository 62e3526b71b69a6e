using IxvoNo.API.Enums;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    /// <summary>
    /// Any session in the loggedIn state may send this. The client GUID goes before the document
    /// GUID, 32 bytes in all.
    /// </summary>
    [AllowInState(ConnectionState.loggedIn)]
    public class CREATE_NEW_DOCUMENT : BaseMessage<Types.Empty>
    {
        //  Parameters
        //
        // clientId:   The client the document belongs to.
        // documentId: ID of the new document.

        public CREATE_NEW_DOCUMENT(System.Guid clientId, System.Guid documentId) =>
            request = new Packet(ClientOpCode.CREATE_NEW_DOCUMENT, 32)
            .WriteGuid(clientId)
            .WriteGuid(documentId);

        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
