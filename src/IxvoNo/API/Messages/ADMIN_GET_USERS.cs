using System.Collections.Generic;
using IxvoNo.API.Enums;
using IxvoNo.DTS.Enums;

namespace IxvoNo.API.Messages
{
    using Types;
    using IxvoNo.DTS;
    using static IxvoNo.DTS.UsersList;

    /// <summary>
    /// request to get <see cref="UserShortInfo"/> for all existing users in client info
    /// </summary>
    [AllowInState(ConnectionState.LOGGED_IN_MANAGER)]
    public class ADMIN_GET_USERS : BaseMessage<UsersList>
    {
        public ADMIN_GET_USERS()
        {
            // The request carries no content, so it starts with zero capacity.
            this.request = new Packet(ClientOpCode.ADMIN_GET_USERS, 0 /* with areas of 24bytes and 5k users - it's just 153kB */ );
        }

        /// <summary>
        /// Reply layout: one ServerError byte, then the UserShort array only when it is OK. On any
        /// other error the array is never read and response stays default.
        /// </summary>
        protected override void PacketToRX(Packet packet, out UsersList response, out ServerError error)
        {
            error = (ServerError) packet.ReadByte();
            if (error == ServerError.OK)
            {
                UserShort[] users = packet.ReadArray<UserShort>();
                response = new UsersList()
                {
                    users = new List<UserShort>(users).ConvertAll(x => x.ToUserShortInfo()),
                };
            }
            else
            {
                response = default;
            }
        }
    }
}
