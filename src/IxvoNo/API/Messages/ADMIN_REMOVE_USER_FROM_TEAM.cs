/*
 * Sends a manager-only request taking a user out of a team and reads back the server's one-byte
 * error code with no other payload.
 */
using System;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{

    /// <summary>
    /// Sends request to remove given <paramref name="userId"/> from team with <paramref name="teamId"/>.
    /// </summary>
    [AllowInState(ConnectionState.LOGGED_IN_MANAGER)]
    public class ADMIN_REMOVE_USER_FROM_TEAM : BaseMessage<Empty>
    {
        public ADMIN_REMOVE_USER_FROM_TEAM(Guid userId, Guid teamId)
        {
            // The user GUID goes first and the team GUID second, unlike ADD_CLIENT_TO_TEAM, which
            // writes the team first, so the order here must not be copied from there; 32 bytes
            // hold both GUIDs.
            this.request = new Packet(ClientOpCode.ADMIN_REMOVE_USER_FROM_TEAM, 32)
                .WriteGuid(userId)
                .WriteGuid(teamId);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError) packet.ReadByte();
        }
    }
}
