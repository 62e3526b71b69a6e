/*
 * Sends a manager-only request adding one product, converted from ProductInfo to its id-and-name
 * wire form, and reads back only the error byte.
 */
using IxvoNo.API.Enums;
using IxvoNo.Common;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    using Types;
    using static DTS.ProductsList;

    [AllowInState(ConnectionState.LOGGED_IN_MANAGER)]
    public class ADD_PRODUCT : BaseMessage<Empty>
    {
        public ADD_PRODUCT(ProductInfo productInfo)
        {
            // Conversion to Product keeps just the id and name, which are all that Product writes
            // to the stream.
            var product = new Product(productInfo);
            
            this.request = new Packet(ClientOpCode.ADD_PRODUCT, 100/* heh... actually no */).Write(product);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError) packet.ReadByte();
        }
    }
}
