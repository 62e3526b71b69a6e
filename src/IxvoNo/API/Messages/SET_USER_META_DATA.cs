/*
 * Stores one key/value setting for the given user, sent as the user Guid followed by the key and
 * value texts. The reply carries only an error byte, so success is judged by ServerError alone.
 */
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using System;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedIn)]
    public class SET_USER_META_DATA : BaseMessage<Types.Empty>
    {
        //  Parameters
        //
        // userId:      User to change
        // key, value:  Setting to save.

        public SET_USER_META_DATA(Guid userId, string key, string value) =>
            request = new Packet(ClientOpCode.SET_USER_META_DATA, 200)
            .WriteGuid(userId)
            .WriteText(key)
            .WriteText(value);

        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
