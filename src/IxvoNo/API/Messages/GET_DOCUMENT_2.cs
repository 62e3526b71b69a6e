/*
 * Fetches a document's header by its Guid for a logged-in user. It reads the document id, the
 * client id, a flag for whether the user has revisions, and a Guid array of revision ids. These
 * are gathered into locals before the DocumentInfo is built, so the read order is fixed by the
 * sequence of statements.
 */
using IxvoNo.API.Enums;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using System;
using System.Collections.Generic;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedIn)]
    public class GET_DOCUMENT_2 : BaseMessage<DocumentInfo>
    {
        //  Parameters
        //
        // documentId: The document to query: its client and its revisions, oldest first.

        public GET_DOCUMENT_2(Guid documentId) =>
            request = new Packet(ClientOpCode.GET_DOCUMENT_2, 16)
            .WriteGuid(documentId);

        protected override void PacketToRX(Packet packet,
            out DocumentInfo response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
            if (error == ServerError.ERROR_NONE)
            {
                // Guid
                var typedId = packet.ReadGuid();

                // Guid
                var typedClientId = packet.ReadGuid();

                // Boolean
                var typedHasMyRevisions = packet.ReadBoolean();

                // Guid[]
                var typedRevisions = packet.ReadGuidArray();

                // The id goes to the constructor rather than the initializer. The revision Guids
                // are wrapped by GuidSerializable.ConvertArray and copied into a new list that
                // keeps their order.
                response = new DocumentInfo(typedId)
                {
                    clientId = typedClientId,
                    hasMyRevisions = typedHasMyRevisions,
                    revisions = new List<GuidSerializable>(GuidSerializable.ConvertArray(typedRevisions)),
                };
            }
            else
            {
                // Any error code rejects the promise in the base class, so this default is never
                // resolved.
                response = default(DocumentInfo);
            }
        }
    }
}
