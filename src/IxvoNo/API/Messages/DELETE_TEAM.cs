/*
 * Deletes one team by its Guid once logged in. The server's reply is a single error byte, which
 * becomes Empty on success or a mapped exception.
 */
using IxvoNo.API.Enums;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedIn)]
    public class DELETE_TEAM : BaseMessage<Types.Empty>
    {
        //  Parameters
        //
        // teamId: The team to delete.

        public DELETE_TEAM(System.Guid teamId) =>
            request = new Packet(ClientOpCode.DELETE_TEAM, 16)
            .WriteGuid(teamId);

        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            // Only the error byte exists in the answer, so the parse ends after one read.
            error = (ServerError)packet.ReadByte();
        }
    }
}
