/*
 * Looks up one user's profile by Guid, permitted whether logged in or out. It builds a UserInfo
 * from eight fields read in a fixed wire order after the error byte.
 */
using IxvoNo.API.Enums;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using System;

namespace IxvoNo.API.Messages
{
    [AllowInState(ConnectionState.loggedOut)]
    [AllowInState(ConnectionState.loggedIn)]
    public class GET_USER_INFO : BaseMessage<UserInfo>
    {
        //  Parameters
        //
        // userId: The user to query.

        public GET_USER_INFO(Guid userId) =>
            // 1 * 16 = 16
            request = new Packet(ClientOpCode.GET_USER_INFO, 16)
            .WriteGuid(userId);

        protected override void PacketToRX(Packet packet,
            out UserInfo response, out ServerError error)
        {
            // If the error byte is not ERROR_NONE, none of the profile fields are read and the
            // response is the default UserInfo.
            error = (ServerError)packet.ReadByte();
            if (error == ServerError.ERROR_NONE)
            {
                // Guid
                var typedId = packet.ReadGuid();

                // Text
                var typedEMail = packet.ReadText();

                // Text
                var typedDisplayName = packet.ReadText();

                // byte
                var typedLanguage = (DTS.Localization.Language)packet.ReadByte();

                // Boolean
                var typedAcceptAllEMails = packet.ReadBoolean();

                // BYTE
                var typedAccessLevel = (AccessLevel)packet.ReadByte();

                // Boolean
                var typedPasswordNeedsUpdate = packet.ReadBoolean();

                // Guid
                var typedTeamId = packet.ReadGuid();

                // The constructor takes access level, language and team id before the two flags,
                // which is not the order the fields arrive in. The reads above must stay in wire
                // order, while the arguments here follow the constructor signature.
                response = new UserInfo(typedId, typedEMail,
                                        typedDisplayName, typedAccessLevel, typedLanguage, typedTeamId,
                                        typedAcceptAllEMails, typedPasswordNeedsUpdate);
            }
            else
            {
                response = default(UserInfo);
            }
        }
    }
}
