/*
 * Deletes a product by its id while logged in. The request is just that Guid, and the reply is a
 * bare error code that settles the promise.
 */
using IxvoNo.API.Enums;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedIn)]
    public class DELETE_PRODUCT : BaseMessage<Types.Empty>
    {
        //  Parameters
        //
        // productId: The product to delete.

        public DELETE_PRODUCT(System.Guid productId) =>
            request = new Packet(ClientOpCode.DELETE_PRODUCT, 16)
            .WriteGuid(productId);

        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            // Reading the error byte alone is enough, because no result data follows it.
            error = (ServerError)packet.ReadByte();
        }
    }
}
