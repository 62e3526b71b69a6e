using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    /// <summary>
    /// Only allowed while logged out.
    /// </summary>
    [AllowInState(ConnectionState.loggedOut)]
    public class REGISTER_NEW_CLIENT : BaseMessage<Types.Empty>
    {
        //  Parameters
        //
        // client: Consists of:
        //      id           ID of the new client
        //      name         Name of the client
        //      contactName  Contact person
        //      contactInfo  Contact information
        //      logoId       The client logo

        public REGISTER_NEW_CLIENT(ClientCreationKit client) =>
            request = new Packet(ClientOpCode.REGISTER_NEW_CLIENT, 200)
            .WriteGuid(client.id)
            .WriteText(client.name)
            .WriteText(client.contactName)
            .WriteText(client.contactInfo)
            .WriteGuid(client.logoId);

        /// <summary>
        /// Only a status byte comes back.
        /// </summary>
        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }

        /// <summary>
        /// Deferred sending is allowed here, while REGISTER_NEW_USER keeps the inherited setting.
        /// </summary>
        public override bool AllowDeferredSending => true;
    }
}
