/*
 * Sends a manager-only request deleting the user with the given GUID; the server answers with a
 * single error byte and no data.
 */
using System;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    /// <summary>
    /// request to delete user 
    /// </summary>
    [AllowInState(ConnectionState.LOGGED_IN_MANAGER)]
    public class ADMIN_DELETE_USER : BaseMessage<Empty>
    {
        public ADMIN_DELETE_USER(Guid userId)
        {
            // A capacity of 16 matches the single 16-byte GUID that makes up the whole content.
            this.request = new Packet(ClientOpCode.ADMIN_DELETE_USER, 16)
                .WriteGuid(userId);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError) packet.ReadByte();
        }
    }
}
