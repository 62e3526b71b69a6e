/*
 * Sends a manager-only request assigning a client to a team and decodes the reply as a one-byte
 * error code with no payload.
 */
using System;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{

    /// <summary>
    /// Assigns client to <paramref name="teamId"/>.
    /// </summary>
    [AllowInState(ConnectionState.LOGGED_IN_MANAGER)]
    public class ADD_CLIENT_TO_TEAM : BaseMessage<Empty>
    {
        public ADD_CLIENT_TO_TEAM(Guid clientId, Guid teamId)
        {
            // The team GUID is written before the client GUID, the reverse of the constructor's
            // parameter order; the capacity of 32 covers both 16-byte GUIDs.
            this.request = new Packet(ClientOpCode.ADD_CLIENT_TO_TEAM, 32/* 16 is quite enough */)
                .WriteGuid(teamId)
                .WriteGuid(clientId);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError) packet.ReadByte();
        }
    }
}
