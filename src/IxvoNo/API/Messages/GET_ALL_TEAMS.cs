/*
 * Lists all teams visible to the logged-in user. The request has no body. On success the answer is
 * an array of TeamShort records, each converted to its info form inside a TeamsList.
 */
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using System.Collections.Generic;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedIn)]
    public class GET_ALL_TEAMS : BaseMessage<TeamsList>
    {
        //  Parameters
        //
        // This command has no parameters.

        public GET_ALL_TEAMS() => request = new Packet(ClientOpCode.GET_ALL_TEAMS, 0);

        protected override void PacketToRX(Packet packet, out TeamsList response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
            if (error == ServerError.ERROR_NONE)
            {
                var typedTeams = packet.ReadArray<TeamShort>();

                // new List copies the array, then ConvertAll maps each TeamShort through
                // ToTeamShortInfo into a new list in the same order.
                response = new TeamsList
                {
                    teams = new List<TeamShort>(typedTeams).ConvertAll(x => x.ToTeamShortInfo()),
                };
            }
            else
            {
                // Never delivered, since an error code makes the base class reject the promise.
                response = default(TeamsList);
            }
        }
    }
}
