/*
 * Asks the server, after login only, to delete one category by its id. The promise settles with an
 * Empty result or with an exception mapped from the error byte.
 */
using IxvoNo.API.Enums;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedIn)]
    public class DELETE_CATEGORY : BaseMessage<Types.Empty>
    {
        //  Parameters
        //
        // categoryId: The category to delete, global or of a team.

        public DELETE_CATEGORY(System.Guid categoryId) =>
            request = new Packet(ClientOpCode.DELETE_CATEGORY, 16)
            .WriteGuid(categoryId);

        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            // A successful answer carries no payload, so reading the single error byte is the
            // whole parse.
            error = (ServerError)packet.ReadByte();
        }
    }
}
