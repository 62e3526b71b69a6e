/*
 * Fetches a single metadata value for a user. The request is the user Guid followed by the key
 * text, and the text after an ERROR_NONE byte is the value.
 */
using IxvoNo.API.Enums;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using System;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedIn)]
    public class GET_USER_META_DATA : BaseMessage<string>
    {
        //  Parameters
        //
        // userId: The user to get a setting for
        // key:    The setting to get

        public GET_USER_META_DATA(Guid userId, string key) =>
            request = new Packet(ClientOpCode.GET_USER_META_DATA, 100)
            .WriteGuid(userId)
            .WriteText(key);

        protected override void PacketToRX(Packet packet, out string response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
            if (error == ServerError.ERROR_NONE)
            {
                response = packet.ReadText();
            }
            else
            {
                // Every non-success code maps to a null value.
                response = null;
            }
        }
    }
}
