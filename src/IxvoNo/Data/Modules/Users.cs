/*
 * Wraps the server's user calls with three local caches: the list of all users, one info entry per
 * user, and one metadata pack per user, the latter two keyed by the user id as a string. Reads try
 * the in-memory copy first unless a server refresh is forced, then ask the server and save its
 * answer; if that fails with a DisconnectException, they fall back to the copy on disk. Writes go
 * to the server first, and only after it succeeds do they patch the caches, inform the teams
 * module and raise an event. Subscribers therefore see the cache already updated.
 */
using System;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS;
using IxvoNo.DTS.Exceptions;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.Interfaces;

namespace IxvoNo.Data.Modules
{
    public class Users : IUsers
    {
        /// <summary>
        /// Starting each event with an empty lambda keeps the delegate non-null, so raising it with
        /// no subscribers does not throw a NullReferenceException.
        /// </summary>
        public event Action<UserInfo> OnCreated = u => { };
        public event Action<UserInfo> OnChanged = u => { };
        public event Action<GuidSerializable> OnDeleted = x => { };

        private readonly Data data;
        /// <summary>
        /// Holds one UsersList for everyone, while the two multi caches below hold one entry per
        /// user id.
        /// </summary>
        private readonly ISmartCacheSingle<UsersList> userListCache;
        private readonly ISmartCacheMulti<UserInfo> usersCache;
        private readonly ISmartCacheMulti<KeyValuePairs> usersMetaDataCache;

        public Users(Data data, ILocalCache localCache)
        {
            this.data = data;
            this.userListCache = localCache.CreateSmartCacheSingleJson<UsersList>( "users.json" );
            this.usersCache = localCache.CreateSmartCacheMultiJson<UserInfo>( "user-{0}.json" );
            this.usersMetaDataCache = localCache.CreateSmartCacheMultiJson<KeyValuePairs>( "user-{0}-meta.json" );
        }

        /// <summary>
        /// Resolves at once from memory when allowed; otherwise the returned pooled deferred
        /// settles when the server call finishes.
        /// </summary>
        public IPromise<UsersList> GetList(bool forceUpdateFromServer)
        {
            UsersList usersList;
            if (!forceUpdateFromServer && userListCache.TryLoadFromMemory(out usersList))
                return Deferred<UsersList>.Resolved(usersList);

            Deferred<UsersList> resultPromise = Deferred<UsersList>.GetFromPool();

            data.ServerAPI.GetUsers()
            .Done(serverUsersList => {
                userListCache.Save(serverUsersList);
                resultPromise.Resolve(serverUsersList);
            })
            .Fail(ex => {
                // The disk copy is used only when no refresh was forced and the failure is a
                // disconnect. Other server errors, and every error on a forced refresh, reach the
                // caller so stale data never hides them.
                if (!forceUpdateFromServer && ex is DisconnectException && userListCache.TryLoadFromDisk(out usersList)) 
                    resultPromise.Resolve(usersList);
                else 
                    resultPromise.Reject(ex);
            });

            return resultPromise;
        }

        /// <summary>
        /// Follows the same memory, then server, then disk-on-disconnect path as GetList, but for a
        /// single user's cache entry. useAdminPrivileges is passed on to the server call.
        /// </summary>
        public IPromise<UserInfo> Get(Guid userId, bool useAdminPrivileges, bool forceUpdateFromServer)
        {
            UserInfo userInfo;
            if (!forceUpdateFromServer && usersCache.TryLoadFromMemory(userId.ToString(), out userInfo))
                return Deferred<UserInfo>.Resolved(userInfo);

            Deferred<UserInfo> resultPromise = Deferred<UserInfo>.GetFromPool();

            data.ServerAPI.GetUser(userId, useAdminPrivileges)
            .Done(serverUserInfo => {
                usersCache.Save(userId.ToString(),serverUserInfo);
                resultPromise.Resolve(serverUserInfo);
            })
            .Fail(ex => {
                if (!forceUpdateFromServer && ex is DisconnectException && usersCache.TryLoadFromDisk(userId.ToString(), out userInfo)) 
                    resultPromise.Resolve(userInfo);
                else 
                    resultPromise.Reject(ex);
            });

            return resultPromise;
        }

        public IPromise Add(UserCreationKit user, bool useAdminPrivileges)
        {
            IPromise promise = data.ServerAPI.AddUser(user,useAdminPrivileges);
            promise.Done(() => {
                 // The cached entry is built from the creation kit rather than fetched again, so
                 // it holds only what the kit carries.
                 UserInfo userInfo = new UserInfo(user);
                 usersCache.Save(user.id.ToString(),userInfo);
                 userListCache.Edit(list => {
                     bool isAdmin = !useAdminPrivileges;
                     UsersList.UserShortInfo userShortInfo = new UsersList.UserShortInfo(user.id,user.displayName,user.eMail,isAdmin);
                     list.Add(userShortInfo);
                     return list;
                 });
                 // Adds the new user to the team named by user.teamId, so team data stays in step
                 // without a reload.
                 data.TeamsInt.HandleNewTeammate(user.teamId,new TeamInfo.Teammate(userInfo));
                OnCreated(userInfo);
             });
            return promise;
        }

        /// <summary>
        /// Nothing about passwords is cached, so this just passes the server promise through.
        /// </summary>
        public IPromise ResetPassword( ResetPasswordMail mail)
        {
            return data.ServerAPI.ResetPassword(mail);
        }

        /// <summary>
        /// Callers get the server promise itself; cache patching and the change event run as a side
        /// effect once it succeeds.
        /// </summary>
        public IPromise Edit(UserEditingKit user, bool useAdminPrivileges)
        {
            IPromise promise = data.ServerAPI.EditUser(user, useAdminPrivileges);
            promise.Done(() => {
                usersCache.Edit(user.id.ToString(), userInfo => {
                    userInfo.displayName = user.displayName;
                    userInfo.eMail = user.eMail;
                    userInfo.avatarId = user.avatarId;
                    return userInfo; });
                // forceUpdate is false here, so when the memory cache holds the entry just
                // patched, OnChanged gets it without a server trip. If this Get fails, OnChanged
                // is not raised, but the returned promise has already succeeded.
                Get(user.id,useAdminPrivileges,false).Done(OnChanged);
            });
            return promise;
        }

        /// <summary>
        /// Same pattern as Edit: server first, then patch the cached accessLevel, then re-read for
        /// OnChanged.
        /// </summary>
        public IPromise SetAccessLevel(Guid userId, AccessLevel accessLevel)
        {
            IPromise promise = data.ServerAPI.SetUserAccessLevel(userId, accessLevel);
            promise.Done(() => {
                usersCache.Edit(userId.ToString(), userInfo => {
                    userInfo.accessLevel = accessLevel;
                    return userInfo; });
                // Unlike Edit, the re-read here always passes false for admin privileges.
                Get(userId, false,false).Done(OnChanged);
            });
            return promise;
        }

        /// <summary>
        /// Stores the lock state in the cached isBlocked field after the server accepts it.
        /// </summary>
        public IPromise SetLock(Guid userId, bool isLocked)
        {
            IPromise promise = data.ServerAPI.SetUserLock(userId, isLocked);
            promise.Done(() => {
                usersCache.Edit(userId.ToString(), userInfo => {
                    userInfo.isBlocked = isLocked;
                    return userInfo; });
                Get(userId, false,false).Done(OnChanged);
            });

            return promise;
        }

        /// <summary>
        /// Patches only avatarId; the rest of the cached entry is left as it was.
        /// </summary>
        public IPromise SetAvatar(Guid userId, Guid avatarId)
        {
            IPromise promise = data.ServerAPI.SetUserAvatar(userId, avatarId);
            promise.Done(() => {
                usersCache.Edit(userId.ToString(), userInfo => {
                    userInfo.avatarId = avatarId;
                    return userInfo; });
                Get(userId, false,false).Done(OnChanged);
            });

            return promise;
        }

        /// <summary>
        /// Passwords are not cached, so the server promise is returned as is.
        /// </summary>
        public IPromise SetPassword(Guid userId, string password)
        {
            return data.ServerAPI.SetUserPassword(userId, password);
        }

        /// <summary>
        /// Updates the cached language after the server accepts it, then re-reads for OnChanged.
        /// </summary>
        public IPromise SetLanguage(Guid userId, Language language)
        {
            IPromise promise = data.ServerAPI.SetUserLanguage(userId, language);
            promise.Done(() => {
                usersCache.Edit(userId.ToString(), userInfo => {
                    userInfo.language = language;
                    return userInfo; });
                Get(userId, false,false).Done(OnChanged);
            });

            return promise;
        }

        /// <summary>
        /// Removes the user in order: the info entry, the list entry, the team membership, and then
        /// raises OnDeleted with the id.
        /// </summary>
        public IPromise Delete(Guid userId)
        {
            IPromise promise = data.ServerAPI.DeleteUser(userId);
            promise.Done(() => {
                usersCache.Delete(userId.ToString());
                userListCache.Edit(list => {
                    list.Remove(userId);
                    return list;
                });
                data.TeamsInt.HandleUserDelete(userId);
                OnDeleted(userId);
            });
            return promise;
        }

        /// <summary>
        /// Takes no force flag, so a metadata pack in memory is always reused. The server is asked
        /// only on a memory miss, and the disk copy only when that request fails with a disconnect.
        /// </summary>
        public IPromise<KeyValuePairs> GetMetaDataAll(Guid userId)
        {
            KeyValuePairs pack;
            if (usersMetaDataCache.TryLoadFromMemory(userId.ToString(), out pack))
                return Deferred<KeyValuePairs>.Resolved(pack);

            Deferred<KeyValuePairs> resultPromise = Deferred<KeyValuePairs>.GetFromPool();

            data.ServerAPI.GetUserMetaDataAll(userId)
            .Done(serverPack => {
                usersMetaDataCache.Save(userId.ToString(),serverPack);
                resultPromise.Resolve(serverPack);
            })
            .Fail(ex => {
                if (ex is DisconnectException && usersMetaDataCache.TryLoadFromDisk(userId.ToString(), out pack)) 
                    resultPromise.Resolve(pack);
                else 
                    resultPromise.Reject(ex);
            });

            return resultPromise;
        }

        /// <summary>
        /// Looks the key up by the enum member's name. A missing key rejects with
        /// NotFoundException, while a failure to fetch the pack passes on the original exception.
        /// </summary>
        public IPromise<string> GetMetaData(Guid userId, UserMetaDataKey key)
        {
            Deferred<string> result = Deferred<string>.GetFromPool();
            GetMetaDataAll(userId)
            .Done(dictionary => {
                string value;
                if(dictionary.TryGet(key.ToString(),out value))
                    result.Resolve(value);
                else
                    result.Reject(new NotFoundException());
            })
            .Fail(ex => {
                result.Reject(ex);
            });
            return result;
        }

        public IPromise SetMetaData(Guid userId, UserMetaDataKey key, string value)
        {
            // The same string is sent to the server and used in the cache, so both stores use one
            // key.
            string keyString = key.ToString();
             IPromise promise = data.ServerAPI.SetUserMetaData( userId, keyString, value );
            promise.Done(() => {
                // The cached pack is changed only after the server confirms the write; a failed
                // write leaves the cache as it was.
                usersMetaDataCache.Edit(userId.ToString(), pack => {
                    pack.Set(keyString, value);
                    return pack; });
            });

            return promise;
        }

        public IPromise DeleteMetaData(Guid userId, UserMetaDataKey key)
        {
            string keyString = key.ToString();
            // Mirrors SetMetaData: the key is removed from the cached pack only after the server
            // confirms the delete.
            IPromise promise = data.ServerAPI.DeleteUserMetaData( userId, keyString );
            promise.Done(() => {
                usersMetaDataCache.Edit(userId.ToString(), pack => {
                    pack.Delete(keyString);
                    return pack; });
            });

            return promise;
        }
    }
}
