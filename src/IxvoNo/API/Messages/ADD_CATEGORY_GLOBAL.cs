/*
 * Builds a manager-only request that sends one category, converted from CategoryInfo to its wire
 * form, and reads back only a one-byte server error code.
 */
using IxvoNo.Common;
using IxvoNo.API.Enums;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    using Types;
    using static DTS.CategoriesList;

    [AllowInState(ConnectionState.LOGGED_IN_MANAGER)]
    public class ADD_CATEGORY_GLOBAL : BaseMessage<Empty>
    {
        public ADD_CATEGORY_GLOBAL(CategoryInfo categoryInfo)
        {
            var category = new Category(categoryInfo);
            
            // The 250 is the initial buffer capacity handed to the stream, so writing a typical
            // category need not grow the buffer.
            this.request = new Packet(ClientOpCode.ADD_CATEGORY_GLOBAL, 250/* enough to hold at least 20 additional GUIDs */).Write(category);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            // The reply holds only the status byte, so the response stays empty whatever the
            // error.
            error = (ServerError) packet.ReadByte();
        }
    }
}
