/*
 * Sends a manager-only request that attaches a category to one team: the team GUID goes first,
 * then the category in wire form, and the reply is a single error byte.
 */
using IxvoNo.API.Enums;
using IxvoNo.Common;
using IxvoNo.DTS.Enums;
using System;

namespace IxvoNo.API.Messages
{
    using Types;
    using static DTS.CategoriesList;

    [AllowInState(ConnectionState.LOGGED_IN_MANAGER)]
    public class ADD_CATEGORY_TEAM : BaseMessage<Empty>
    {
        public ADD_CATEGORY_TEAM(Guid teamId, CategoryInfo categoryInfo)
        {
            var category = new Category(categoryInfo);
            
            // Field order is part of the protocol: teamId must come before the category, since the
            // receiver reads them in the order written.
            this.request = new Packet(ClientOpCode.ADD_CATEGORY_TEAM, 250/* enough to hold at least 20 additional GUIDs */)
                .WriteGuid(teamId)
                .Write(category);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError) packet.ReadByte();
        }
    }
}
