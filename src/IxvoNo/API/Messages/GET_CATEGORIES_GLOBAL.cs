/*
 * Fetches the global categories for a logged-in user with an empty request. A successful answer is
 * an array of Category records, converted one by one into the info form held by CategoriesList.
 */
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using System.Collections.Generic;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedIn)]
    public class GET_CATEGORIES_GLOBAL : BaseMessage<CategoriesList>
    {
        //  Parameters
        //
        // This command has no parameters: the global categories.

        public GET_CATEGORIES_GLOBAL() => request = new Packet(ClientOpCode.GET_CATEGORIES_GLOBAL, 0);

        protected override void PacketToRX(Packet packet, out CategoriesList response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
            if (error == ServerError.ERROR_NONE)
            {
                // ReadArray must come right after the error byte, which is the only thing before
                // the array in this answer.
                var typedCategories = packet.ReadArray<Category>();

                response = new CategoriesList
                {
                    categories = new List<Category>(typedCategories).ConvertAll(x => x.ToCategoryInfo()),
                };
            }
            else
            {
                response = default(CategoriesList);
            }
        }
    }
}
