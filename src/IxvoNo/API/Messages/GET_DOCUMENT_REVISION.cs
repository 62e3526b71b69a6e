/*
 * Requests one revision by its Guid. On success it reads, in order, the revision id, the author
 * id, two texts that are read but not kept, and the serialized data text. Only the id, the author
 * and the serialized data reach the DocumentRevisionInfo, so name and description have to come
 * from the data itself.
 */
using IxvoNo.API.Enums;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using System;

namespace IxvoNo.API.Messages
{
    /// <summary>
    /// Downloads a document revision.
    /// </summary>
    [AllowInState(ConnectionState.loggedIn)]
    public class GET_DOCUMENT_REVISION : BaseMessage<DocumentRevisionInfo>
    {
        //  Parameters
        //
        // revisionId: The revision to get.

        public GET_DOCUMENT_REVISION(Guid revisionId) =>
            request = new Packet(ClientOpCode.GET_DOCUMENT_REVISION, 16)
            .WriteGuid(revisionId);

        protected override void PacketToRX(Packet packet,
            out DocumentRevisionInfo response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
            if (error == ServerError.ERROR_NONE)
            {
                // Guid
                var typedId = packet.ReadGuid();

                // Guid
                var typedAuthorId = packet.ReadGuid();

                // Text, Text: name and description, also held by the serialized data
                packet.ReadText();
                // Both discarded reads must stay: removing one would shift the stream, and the
                // serialized data would then be read from the name or description position.
                packet.ReadText();

                // Text
                var typedDataSerialized = packet.ReadText();

                response = new DocumentRevisionInfo
                {
                    id = typedId,
                    authorId = typedAuthorId,
                    dataSerialized = typedDataSerialized,
                };
            }
            else
            {
                // Unused, since the base rejects the promise for every code other than ERROR_NONE.
                response = default(DocumentRevisionInfo);
            }
        }
    }
}
