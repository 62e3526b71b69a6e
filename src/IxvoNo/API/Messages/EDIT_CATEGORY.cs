using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    /// <summary>
    /// The category is sent as the same Category record that ADD_CATEGORY_GLOBAL uses. No team GUID
    /// is sent in front of it.
    /// </summary>
    [AllowInState(ConnectionState.loggedIn)]
    public class EDIT_CATEGORY : BaseMessage<Types.Empty>
    {
        //  Parameters
        //
        // category: The category to save, global or of a team, found by its id.

        public EDIT_CATEGORY(CategoriesList.CategoryInfo category) =>
            request = new Packet(ClientOpCode.EDIT_CATEGORY, 200)
            .Write(new Category(category));

        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
