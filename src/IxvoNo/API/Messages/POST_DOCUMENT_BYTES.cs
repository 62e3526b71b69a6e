using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    /// <summary>
    /// Uploads a document revision.
    /// </summary>
    [AllowInState(ConnectionState.loggedIn)]
    public class POST_DOCUMENT_BYTES : BaseMessage<Types.Empty>
    {
        //  Parameters
        //
        // documentId:      The document ID.
        // revisionInfo:    The document to upload. Contents:
        //                      id          Revision ID
        //                      authorId    User uploading the document
        //                      Data.Name   Name of the document
        //                      Data.Desc.  Description of the document
        //                      data...     The serialized document data

        public POST_DOCUMENT_BYTES(System.Guid documentId, DocumentRevisionInfo revisionInfo) =>
            request = new Packet(ClientOpCode.POST_DOCUMENT_BYTES, 16 * 1024)
            .WriteGuid(documentId)
            .WriteGuid(revisionInfo.id)
            .WriteGuid(revisionInfo.authorId)
            .WriteText(revisionInfo.Data.Name)
            .WriteText(revisionInfo.Data.Description)
            .WriteText(revisionInfo.dataSerialized);

        /// <summary>
        /// The reply is just a status byte; no revision data is echoed back.
        /// </summary>
        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }

        /// <summary>
        /// Opts in to deferred sending, as do POST_IMAGE_BYTES, REGISTER_NEW_CLIENT and
        /// SEND_SYSTEM_LOG. The other messages here keep the inherited setting.
        /// </summary>
        public override bool AllowDeferredSending => true;
    }
}
