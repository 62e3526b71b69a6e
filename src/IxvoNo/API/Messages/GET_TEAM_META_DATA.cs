/*
 * Asks the server for one team setting by key, sending the team Guid and then the key text, and
 * returns the stored text on success.
 */
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using System;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedIn)]
    public class GET_TEAM_META_DATA : BaseMessage<string>
    {
        //  Parameters
        //
        // teamID:  The team to query
        // key:     The specific setting to get

        public GET_TEAM_META_DATA(Guid teamId, string key) =>
            request = new Packet(ClientOpCode.GET_TEAM_META_DATA, 100)
            .WriteGuid(teamId)
            .WriteText(key);

        protected override void PacketToRX(Packet packet, out string response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
            if (error == ServerError.ERROR_NONE)
            {
                response = packet.ReadText();
            }
            else
            {
                // Any error leaves the value null; a successful read returns whatever text follows
                // the error byte, even if that text is empty.
                response = null;
            }
        }
    }
}
