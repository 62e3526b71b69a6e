/*
 * Lists all products for a logged-in user with an empty request. On success the answer is an array
 * of Product records, each converted to its info form in a ProductsList.
 */
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using System.Collections.Generic;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedIn)]
    public class GET_PRODUCTS : BaseMessage<ProductsList>
    {
        //  Parameters
        //
        // This command has no parameters.

        public GET_PRODUCTS() => request = new Packet(ClientOpCode.GET_PRODUCTS, 0);

        protected override void PacketToRX(Packet packet, out ProductsList response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
            if (error == ServerError.ERROR_NONE)
            {
                var typedProducts = packet.ReadArray<Product>();

                // The array is copied into a List, then ConvertAll calls ToProductInfo on each
                // item, keeping the server's order.
                response = new ProductsList
                {
                    products = new List<Product>(typedProducts).ConvertAll(x => x.ToProductInfo()),
                };
            }
            else
            {
                // Unused, because an error code makes the base class reject rather than resolve.
                response = default(ProductsList);
            }
        }
    }
}
