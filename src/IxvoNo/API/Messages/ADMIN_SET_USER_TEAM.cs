using System;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{

    /// <summary>
    /// Sends request to set team for user with <paramref name="userId"/> to team with <paramref name="teamId"/>.
    /// </summary>
    [AllowInState(ConnectionState.LOGGED_IN_MANAGER)]
    public class ADMIN_SET_USER_TEAM : BaseMessage<Empty>
    {
        public ADMIN_SET_USER_TEAM(Guid userId, Guid teamId)
        {
            // The user GUID comes before the team GUID, 32 bytes in all. The reply is only an
            // error byte, so success resolves the promise with an Empty.
            this.request = new Packet(ClientOpCode.ADMIN_SET_USER_TEAM, 32)
                .WriteGuid(userId)
                .WriteGuid(teamId);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError) packet.ReadByte();
        }
    }
}
