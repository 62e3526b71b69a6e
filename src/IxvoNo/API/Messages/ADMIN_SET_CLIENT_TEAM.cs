/*
 * Sends a manager-only request that sets a client's team, with the client GUID written ahead of
 * the team GUID, and reads back only a status byte.
 */
using System;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{

    /// <summary>
    /// Sets user/device (<paramref name="clientId"/>) team to <paramref name="teamId"/> 
    /// </summary>
    [AllowInState(ConnectionState.LOGGED_IN_MANAGER)]
    public class ADMIN_SET_CLIENT_TEAM : BaseMessage<Empty>
    {
        public ADMIN_SET_CLIENT_TEAM(Guid clientId, Guid teamId)
        {
            // Capacity 32 equals two 16-byte GUIDs; the receiver reads the client and then the
            // team, so swapping the writes would swap their meaning.
            this.request = new Packet(ClientOpCode.ADMIN_SET_CLIENT_TEAM, 32)
                .WriteGuid(clientId)
                .WriteGuid(teamId);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError) packet.ReadByte();
        }
    }
}
