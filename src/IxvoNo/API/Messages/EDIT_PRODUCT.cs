/*
 * Saves an edited product, converted into a Product record and written as the request body, logged
 * in only. The server finds the product by the id inside that record and replies with only an
 * error byte.
 */
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedIn)]
    public class EDIT_PRODUCT : BaseMessage<Types.Empty>
    {
        //  Parameters
        //
        // product: The product to save, found by its id.

        public EDIT_PRODUCT(ProductsList.ProductInfo product) =>
            request = new Packet(ClientOpCode.EDIT_PRODUCT, 100)
            .Write(new Product(product));

        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            // Success carries no data, so the error byte is all that is read.
            error = (ServerError)packet.ReadByte();
        }
    }
}
