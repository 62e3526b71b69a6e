using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using System;

namespace IxvoNo.API.Messages
{
    /// <summary>
    /// The team Guid comes first, then key and value. GET_TEAM_META_DATA takes the same teamId and
    /// key.
    /// </summary>
    [AllowInState(ConnectionState.loggedIn)]
    public class SET_TEAM_META_DATA : BaseMessage<Types.Empty>
    {
        //  Parameters
        //
        // teamId:  The team to change
        // key:     Which setting to save in team
        // value:   Which value to save it as

        public SET_TEAM_META_DATA(Guid teamId, string key, string value) =>
            request = new Packet(Enums.ClientOpCode.SET_TEAM_META_DATA, 200)
            .WriteGuid(teamId)
            .WriteText(key)
            .WriteText(value);

        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out Enums.ServerError error)
        {
            error = (Enums.ServerError)packet.ReadByte();
        }
    }
}
