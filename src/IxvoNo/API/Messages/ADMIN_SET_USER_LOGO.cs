/*
 * Sends a manager-only request pairing a user GUID with a logo GUID, user first, and reads back a
 * one-byte error code with no payload.
 */
using System;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.LOGGED_IN_MANAGER)]
    public class ADMIN_SET_USER_LOGO : BaseMessage<Empty>
    {
        public ADMIN_SET_USER_LOGO(Guid userId, Guid logoId)
        {
            this.request = new Packet(ClientOpCode.ADMIN_SET_USER_LOGO, 32/* firstly use of 16 guid but let it be not empty */)
                .WriteGuid(userId)
                .WriteGuid(logoId);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError) packet.ReadByte();
        }
    }
}
