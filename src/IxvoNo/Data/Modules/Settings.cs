/*
 * Reads and writes two separate string key-value stores, private and shared, each backed by its
 * own smart cache file. Bulk reads try memory first, then the server, save the server's answer,
 * and fall back to the disk copy only when the server call fails with DisconnectException.
 * Single-key reads filter that bulk result. Each write or delete goes to the server first and
 * patches the cached store only after that call succeeds. The enum overloads turn the enum member
 * name into the string key and delegate to the string versions.
 */
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Interfaces;

namespace IxvoNo.Data.Modules
{
    public class Settings : ISettings
    {
        private readonly Data data;
        /// <summary>
        /// Cached private store. GetPrivate, SetPrivate and DeletePrivate work only on this one.
        /// </summary>
        private readonly ISmartCacheSingle<KeyValuePairs> privateSettings;
        /// <summary>
        /// Cached shared store, kept apart from the private store under its own file name.
        /// </summary>
        private readonly ISmartCacheSingle<KeyValuePairs> sharedSettings;

        public Settings(Data data, ILocalCache localCache)
        {
            this.data = data;

            privateSettings = localCache.CreateSmartCacheSingleJson<KeyValuePairs>("settings_private.json");
            sharedSettings = localCache.CreateSmartCacheSingleJson<KeyValuePairs>("settings_shared.json");
        }

        public IPromise<KeyValuePairs> GetAllPrivate()
        {
            // A store already in memory resolves at once with no server call.
            if (privateSettings.TryLoadFromMemory(out var settings))
            {
                return Deferred<KeyValuePairs>.Resolved(settings);
            }

            var resultPromise = Deferred<KeyValuePairs>.GetFromPool();

            data.ServerAPI.GetAllPrivateSettings()
            .Done(serverSettings =>
            {
                privateSettings.Save(serverSettings);
                resultPromise.Resolve(serverSettings);
            })
            .Fail(ex =>
            {
                // Only a disconnect falls back to the disk copy. Other errors, or a disconnect
                // with nothing on disk, reject with the original exception.
                if (ex is DisconnectException && privateSettings.TryLoadFromDisk(out var cachedSettings))
                {
                    resultPromise.Resolve(cachedSettings);
                    return;
                }

                resultPromise.Reject(ex);
            });

            return resultPromise;
        }

        /// <summary>
        /// Follows the same memory, server, then disk-on-disconnect order as GetAllPrivate, applied
        /// to the shared store.
        /// </summary>
        public IPromise<KeyValuePairs> GetAllShared()
        {
            if (sharedSettings.TryLoadFromMemory(out var settings))
            {
                return Deferred<KeyValuePairs>.Resolved(settings);
            }

            var resultPromise = Deferred<KeyValuePairs>.GetFromPool();

            data.ServerAPI.GetAllSharedSettings()
            .Done(serverSettings =>
            {
                sharedSettings.Save(serverSettings);
                resultPromise.Resolve(serverSettings);
            })
            .Fail(ex =>
            {
                if (ex is DisconnectException && sharedSettings.TryLoadFromDisk(out var cachedSettings))
                {
                    resultPromise.Resolve(cachedSettings);
                    return;
                }

                resultPromise.Reject(ex);
            });

            return resultPromise;
        }

        public IPromise<string> Get(SettingPrivateKey key)
        {
            // The enum member name becomes the key, so renaming an enum member changes which
            // stored setting it reads and writes.
            return GetPrivate(key.ToString());
        }

        /// <summary>
        /// Resolves with the value for key from the private store. A missing key rejects with
        /// NotFoundException, while a failed load passes its own error through.
        /// </summary>
        public IPromise<string> GetPrivate(string key)
        {
            var result = Deferred<string>.GetFromPool();

            GetAllPrivate()
            .Done(settings =>
            {
                if (settings.TryGet(key, out var value))
                {
                    result.Resolve(value);
                    return;
                }

                result.Reject(new NotFoundException());
            })
            .Fail(ex => result.Reject(ex));

            return result;
        }

        public IPromise<string> Get(SettingSharedKey key)
        {
            return GetShared(key.ToString());
        }

        /// <summary>
        /// Works the same way as GetPrivate, but reads the shared store.
        /// </summary>
        public IPromise<string> GetShared(string key)
        {
            var result = Deferred<string>.GetFromPool();

            GetAllShared()
            .Done(settings =>
            {
                if (settings.TryGet(key, out var value))
                {
                    result.Resolve(value);
                    return;
                }

                result.Reject(new NotFoundException());
            })
            .Fail(ex => result.Reject(ex));

            return result;
        }

        public IPromise Set(SettingPrivateKey key, string value)
        {
            return SetPrivate(key.ToString(), value);
        }

        /// <summary>
        /// The local store changes only after the server accepts the value. If the call fails, the
        /// cache keeps its old value and the caller sees the failure on the returned promise.
        /// </summary>
        public IPromise SetPrivate(string key, string value)
        {
            var promise = data.ServerAPI.SetPrivateSetting(key, value);
            promise.Done(() =>
            {
                privateSettings.Edit(settings =>
                {
                    Set(ref settings, key, value);
                    return settings;
                });
            });

            return promise;
        }

        public IPromise Set(SettingSharedKey key, string value)
        {
            return SetShared(key.ToString(), value);
        }

        /// <summary>
        /// Works the same way as SetPrivate, but writes the shared store.
        /// </summary>
        public IPromise SetShared(string key, string value)
        {
            var promise = data.ServerAPI.SetSharedSetting(key, value);
            promise.Done(() =>
            {
                sharedSettings.Edit(settings =>
                {
                    Set(ref settings, key, value);
                    return settings;
                });
            });

            return promise;
        }

        public IPromise Delete(SettingPrivateKey key)
        {
            return DeletePrivate(key.ToString());
        }

        /// <summary>
        /// After the server confirms, every cached pair with this key is removed. Deleting a key
        /// that is not cached leaves the store unchanged.
        /// </summary>
        public IPromise DeletePrivate(string key)
        {
            var promise = data.ServerAPI.DeletePrivateSetting(key);
            promise.Done(() =>
            {
                privateSettings.Edit(settings =>
                {
                    Delete(ref settings, key);
                    return settings;
                });
            });

            return promise;
        }

        public IPromise Delete(SettingSharedKey key)
        {
            return DeleteShared(key.ToString());
        }

        public IPromise DeleteShared(string key)
        {
            var promise = data.ServerAPI.DeleteSharedSetting(key);
            promise.Done(() =>
            {
                sharedSettings.Edit(settings =>
                {
                    Delete(ref settings, key);
                    return settings;
                });
            });

            return promise;
        }

        /// <summary>
        /// Walks backwards so RemoveAt never shifts a pair still to be checked. It removes every
        /// pair whose key matches by ordinal, case-sensitive string equality.
        /// </summary>
        private static void Delete(ref KeyValuePairs keyValuePairs, string key)
        {
            for (var i = keyValuePairs.values.Count - 1; i >= 0; i--)
            {
                if (keyValuePairs.values[i].key == key)
                {
                    keyValuePairs.values.RemoveAt(i);
                }
            }
        }

        private static void Set(ref KeyValuePairs keyValuePairs, string key, string value)
        {
            // Removing first keeps at most one pair per key. The new pair is appended, so an
            // updated key moves to the end of the list.
            Delete(ref keyValuePairs, key);
            keyValuePairs.values.Add(new KeyValuePairs.Pair(key, value));
        }
    }
}
