/*
 * Sends a manager-only request that changes a user's access level and decodes the reply as one
 * error byte.
 */
using System;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{

    /// <summary>
    /// Sets user access level.
    /// </summary>
    [AllowInState(ConnectionState.LOGGED_IN_MANAGER)]
    public class ADMIN_SET_USER_ACCESS_LEVEL : BaseMessage<Empty>
    {
        public ADMIN_SET_USER_ACCESS_LEVEL(Guid userId, AccessLevel accessLevel)
        {
            // The 17 bytes hold the 16-byte user GUID plus the access level, which goes on the
            // wire as one byte carrying the enum's numeric value.
            this.request = new Packet(ClientOpCode.ADMIN_SET_USER_ACCESS_LEVEL, 17)
                .WriteGuid(userId) 
                .WriteByte((byte) accessLevel);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError) packet.ReadByte();
        }
    }
}
