/*
 * Reads one inbox message by its Guid for a logged-in user. A successful answer is parsed straight
 * into an Inbox.Message.
 */
using IxvoNo.API.Enums;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using System;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedIn)]
    public class GET_MESSAGE : BaseMessage<Inbox.Message>
    {
        //  Parameters
        //
        // messageId: The message to read.

        public GET_MESSAGE(Guid messageId) =>
            request = new Packet(ClientOpCode.GET_MESSAGE, 16)
            .WriteGuid(messageId);

        protected override void PacketToRX(Packet packet, out Inbox.Message response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
            if (error == ServerError.ERROR_NONE)
            {
                // Initializer members are read top to bottom, matching the server order: message
                // id, sender id, a 32-bit unsigned timestamp, then the text.
                response = new Inbox.Message
                {
                    id = packet.ReadGuid(),
                    senderId = packet.ReadGuid(),
                    timestamp = packet.ReadUInt32(),
                    text = packet.ReadText(),
                };
            }
            else
            {
                // An error code makes the base reject the promise, so this default never reaches
                // callers.
                response = default(Inbox.Message);
            }
        }
    }
}
