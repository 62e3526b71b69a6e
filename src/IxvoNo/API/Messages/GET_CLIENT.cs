using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using System;
using System.Collections.Generic;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedIn)]
    public class GET_CLIENT : BaseMessage<ClientInfo>
    {
        //  Parameters
        //
        // clientId: The client to query, with its documents.

        public GET_CLIENT(Guid clientId) =>
            request = new Packet(ClientOpCode.GET_CLIENT, 16)
            .WriteGuid(clientId);

        protected override void PacketToRX(Packet packet,
            out ClientInfo response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
            if (error == ServerError.ERROR_NONE)
            {
                // Object initializer members run top to bottom, so this order must match the
                // server layout: id, name, contact name, contact info, logo id, then the document
                // array. Swapping two lines would read bytes into the wrong fields.
                response = new ClientInfo
                {
                    id = packet.ReadGuid(),
                    name = packet.ReadText(),
                    contactName = packet.ReadText(),
                    contactInfo = packet.ReadText(),
                    logoId = packet.ReadGuid(),
                    documents = new List<DocumentShort>(packet.ReadArray<DocumentShort>()).ConvertAll(x => x.ToDocument()),
                };
            }
            else
            {
                // Only reached on an error code, which makes the base reject the promise, so this
                // value goes unused.
                response = default(ClientInfo);
            }
        }
    }
}
