/*
 * Requests every metadata pair stored for one team. The 16-byte request holds just the team Guid,
 * and a successful reply is an array of wire key/value pairs copied one by one into a new
 * KeyValuePairs list.
 */
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using System;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedIn)]
    public class GET_TEAM_META_DATA_ALL : BaseMessage<KeyValuePairs>
    {
        //  Parameters
        //
        // teamID: The team to query

        public GET_TEAM_META_DATA_ALL(Guid teamId) =>
            // 16
            request = new Packet(Enums.ClientOpCode.GET_TEAM_META_DATA_ALL, 16)
            .WriteGuid(teamId);

        protected override void PacketToRX(Packet packet, out KeyValuePairs response, out Enums.ServerError error)
        {
            error = (Enums.ServerError)packet.ReadByte();
            if (error == Enums.ServerError.ERROR_NONE)
            {
                var typedKeyValuePairs = packet.ReadArray<KeyValuePair>();
                // The list is created before the loop, so an empty array from the server still
                // yields an empty list rather than a missing one; only an error gives the default
                // value.
                response = new KeyValuePairs() { values = new System.Collections.Generic.List<KeyValuePairs.Pair>() };
                foreach (var typedKeyValuePair in typedKeyValuePairs)
                {
                    response.values.Add(typedKeyValuePair.ToPair());
                }
            }
            else
            {
                response = default(KeyValuePairs);
            }
        }
    }
}
