using IxvoNo.API.Enums;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    /// <summary>
    /// The user GUID comes first, then the key text. The GUID takes 16 of the 100 bytes, leaving 84
    /// for the key.
    /// </summary>
    [AllowInState(ConnectionState.loggedIn)]
    public class DELETE_USER_META_DATA : BaseMessage<Types.Empty>
    {
        //  Parameters
        //
        // userId: The user to delete a setting for
        // key:    The setting to delete

        public DELETE_USER_META_DATA(System.Guid userId, string key) =>
            request = new Packet(ClientOpCode.DELETE_USER_META_DATA, 100)
            .WriteGuid(userId)
            .WriteText(key);

        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
