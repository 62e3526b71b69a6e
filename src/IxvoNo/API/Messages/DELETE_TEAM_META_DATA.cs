using IxvoNo.API.Enums;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    /// <summary>
    /// The team GUID comes first, then the key text. The GUID takes 16 of the 100 bytes, leaving 84
    /// for the key.
    /// </summary>
    [AllowInState(ConnectionState.loggedIn)]
    public class DELETE_TEAM_META_DATA : BaseMessage<Types.Empty>
    {
        //  Parameters
        //
        // teamId: The team to delete a setting for
        // key:    The setting to delete

        public DELETE_TEAM_META_DATA(System.Guid teamId, string key) =>
            request = new Packet(ClientOpCode.DELETE_TEAM_META_DATA, 100)
            .WriteGuid(teamId)
            .WriteText(key);

        protected override void PacketToRX(Packet packet,
            out Types.Empty response, out ServerError error)
        {
            error = (ServerError)packet.ReadByte();
        }
    }
}
