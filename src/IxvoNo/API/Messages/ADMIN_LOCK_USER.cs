/*
 * Sends a manager-only request that sets or clears a user's locked flag, written as the user GUID
 * followed by the flag; the reply holds only an error byte.
 */
using System;
using IxvoNo.API.Enums;
using IxvoNo.API.Types;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{

    /// <summary>
    /// setup is user locked. Locked user can't login.
    /// </summary>
    [AllowInState(ConnectionState.LOGGED_IN_MANAGER)]
    public class ADMIN_LOCK_USER : BaseMessage<Empty>
    {
        public ADMIN_LOCK_USER(Guid userId, bool isLocked)
        {
            this.request = new Packet(ClientOpCode.ADMIN_LOCK_USER, 17/* 16 + 1 is enough*/)
                .WriteGuid(userId)
                .WriteBoolean(isLocked);
        }

        protected override void PacketToRX(Packet packet, out Empty response, out ServerError error)
        {
            // Locking and unlocking share this reply, so the caller tells the outcomes apart only
            // through the error value.
            error = (ServerError) packet.ReadByte();
        }
    }
}
