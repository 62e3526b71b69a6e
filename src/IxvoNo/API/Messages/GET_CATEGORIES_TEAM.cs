/*
 * Fetches one team's categories, sending the team Guid as the only request field and allowed only
 * after login. The answer is parsed the same way as for global categories: the error byte, then an
 * array of Category records converted into a CategoriesList.
 */
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using System;
using System.Collections.Generic;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedIn)]
    public class GET_CATEGORIES_TEAM : BaseMessage<CategoriesList>
    {
        //  Parameters
        //
        // teamId: The team whose categories to get; none is an empty list.

        public GET_CATEGORIES_TEAM(Guid teamId) =>
            request = new Packet(ClientOpCode.GET_CATEGORIES_TEAM, 16)
            .WriteGuid(teamId);

        protected override void PacketToRX(Packet packet, out CategoriesList response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
            if (error == ServerError.ERROR_NONE)
            {
                // On ERROR_NONE the array follows the error byte directly, with no count or id
                // before it beyond what ReadArray itself reads.
                var typedCategories = packet.ReadArray<Category>();

                response = new CategoriesList
                {
                    categories = new List<Category>(typedCategories).ConvertAll(x => x.ToCategoryInfo()),
                };
            }
            else
            {
                // A rejected promise never passes this default on to callers.
                response = default(CategoriesList);
            }
        }
    }
}
