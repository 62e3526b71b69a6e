/*
 * Sends a manager-only request that links a share key GUID to a document GUID; the reply is just a
 * one-byte server error.
 */
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS.Enums;
using System;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.LOGGED_IN_MANAGER)]
    public class ADD_DOC_SHARE_KEY : BaseMessage<Empty>
    {
        public ADD_DOC_SHARE_KEY(Guid documentId, Guid shareKey)
        {
            // Two 16-byte GUIDs fill the 32-byte capacity exactly, with the document id first and
            // the share key second.
            this.request = new Packet(ClientOpCode.ADD_DOC_SHARE_KEY, 32/* 16 is quite enough */)
                .WriteGuid(documentId)
                .WriteGuid(shareKey);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
