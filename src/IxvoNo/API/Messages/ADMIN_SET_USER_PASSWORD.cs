using System;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{

    /// <summary>
    /// Generally it's stupid thing, but it can be handy sometimes when manager for some reason can't call user for new password
    /// </summary>
    [AllowInState(ConnectionState.LOGGED_IN_MANAGER)]
    public class ADMIN_SET_USER_PASSWORD : BaseMessage<Empty>
    {
        public ADMIN_SET_USER_PASSWORD(Guid userId, string password)
        {
            // The password goes as text right after the user GUID. The 16-byte GUID leaves 84 of
            // the 100 bytes for the text.
            this.request = new Packet(ClientOpCode.ADMIN_SET_USER_PASSWORD, 100 /* maybe slightly more than needed*/)
                .WriteGuid(userId)
                .WriteText(password);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            error = (ServerError) packet.ReadByte();
        }
    }
}
