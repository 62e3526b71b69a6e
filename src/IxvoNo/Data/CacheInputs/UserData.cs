/*
 * Editable copy of a user's profile fields that converts into either an editing kit for an
 * existing user or a creation kit for a new one.
 */
using IxvoNo.Common.Serialization;
using IxvoNo.DTS;
using IxvoNo.DTS.Localization;
using DtoGuid = System.Guid;

namespace IxvoNo.Data.CacheInputs
{
    public class UserData 
    {
        public System.Guid AvatarId;
        public string DisplayName;
        public string EMail;
        public bool PasswordChanged;
        public string NewPassword;
        /// <summary>
        /// Leaves AvatarId as Guid.Empty, the strings null and PasswordChanged false.
        /// </summary>
        public UserData() 
        {
        }

        public UserData(UserInfo user)
        {
            AvatarId = user.avatarId;
            DisplayName = user.displayName;
            EMail = user.eMail;
            PasswordChanged = false;
            // Starts from the unchanged-password mask with PasswordChanged false; ToEditingKit
            // sends that mask as newPassword unless the caller replaces it.
            NewPassword = Defaults.UnchangedPasswordMask;
        }

        public UserEditingKit ToEditingKit(DtoGuid userId)
        {
            return new UserEditingKit
            {
                id = userId,
                displayName = DisplayName,
                eMail = EMail,
                avatarId = AvatarId,
                passwordChanged = PasswordChanged,
                newPassword = NewPassword
            };
        }

        /// <summary>
        /// Has no passwordChanged field, so NewPassword goes out as the password exactly as it
        /// stands.
        /// </summary>
        public UserCreationKit ToCreationKit(DtoGuid userId, DtoGuid teamId, Language language)
        {
            return new UserCreationKit
            {
                id = userId,
                teamId = teamId,
                displayName = DisplayName,
                eMail = EMail,
                password = NewPassword,
                language = language,
                avatarId = AvatarId
            };
        }
    }
}
