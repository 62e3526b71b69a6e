using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    /// <summary>
    /// Removes the public share key for a document.
    /// </summary>
    [AllowInState(ConnectionState.loggedIn)]
    public class REMOVE_DOC_SHARE_KEY : BaseMessage<Types.Empty>
    {
        //  Parameters
        //
        // documentId:  Document to remove share key for.

        public REMOVE_DOC_SHARE_KEY(System.Guid documentId) =>
            // 16
            request = new Packet(ClientOpCode.REMOVE_DOC_SHARE_KEY, 16)
            .WriteGuid(documentId);

        /// <summary>
        /// Only a status byte comes back; there is no key to read.
        /// </summary>
        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
