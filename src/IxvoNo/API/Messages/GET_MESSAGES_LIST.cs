/*
 * Gets the ids of the messages in the logged-in user's inbox. The request has no body, and the
 * answer is a Guid array after the error byte; each id can then be fetched with GET_MESSAGE.
 */
using IxvoNo.API.Enums;
using IxvoNo.DTS.Enums;
using System;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedIn)]
    public class GET_MESSAGES_LIST : BaseMessage<Guid[]>
    {
        //  Parameters
        //
        // This command has no parameters: the inbox is the logged user's.

        public GET_MESSAGES_LIST() => request = new Packet(ClientOpCode.GET_MESSAGES_LIST, 0);

        protected override void PacketToRX(Packet packet, out Guid[] response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
            if (error == ServerError.ERROR_NONE)
            {
                response = packet.ReadGuidArray();
            }
            else
            {
                // Null is never delivered, because the base rejects the promise on any error code.
                response = null;
            }
        }
    }
}
