/*
 * Reads and changes users, their settings and their metadata. Creation, change and deletion are
 * announced through events, and the deletion event carries a GuidSerializable rather than a
 * UserInfo.
 */
using System;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;

namespace IxvoNo.Interfaces
{
    public interface IUsers
    {
        event Action<UserInfo> OnCreated;
        event Action<UserInfo> OnChanged;
        event Action<GuidSerializable> OnDeleted;

        IPromise<UsersList> GetList(bool forceUpdateFromServer = false);
        /// <summary>
        /// Both flags default to false. useAdminPrivileges comes first, so forcing a server read on
        /// its own needs a named argument or both values.
        /// </summary>
        IPromise<UserInfo> Get(Guid userId, bool useAdminPrivileges = false, bool forceUpdateFromServer = false);
        IPromise Add(UserCreationKit user, bool useAdminPrivileges);
        IPromise ResetPassword(ResetPasswordMail mail);
        /// <summary>
        /// Like Add, Edit takes useAdminPrivileges as a required argument with no default.
        /// </summary>
        IPromise Edit(UserEditingKit user, bool useAdminPrivileges);
        IPromise SetAccessLevel(Guid userId, AccessLevel accessLevel);
        IPromise SetLock(Guid userId, bool isLocked);
        IPromise SetAvatar(Guid userId, Guid avatarId);
        IPromise SetPassword(Guid userId, string password);
        IPromise SetLanguage(Guid userId, Language language);
        IPromise Delete(Guid userId);

        IPromise<KeyValuePairs> GetMetaDataAll(Guid userId);
        /// <summary>
        /// The single-key calls take a UserMetaDataKey, while GetMetaDataAll returns every pair.
        /// </summary>
        IPromise<string> GetMetaData(Guid userId, UserMetaDataKey key);
        IPromise SetMetaData(Guid userId, UserMetaDataKey key, string value);
        IPromise DeleteMetaData(Guid userId, UserMetaDataKey key);
    }
}
