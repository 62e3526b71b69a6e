using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;

namespace IxvoNo.Interfaces
{
    /// <summary>
    /// private settings belong to the database instance, shared ones to the whole server; a key enum's member name is the server key
    /// </summary>
    public interface ISettings
    {
        IPromise<KeyValuePairs> GetAllPrivate();
        IPromise<KeyValuePairs> GetAllShared();

        /// <summary>
        /// Uses the enum member's name as the server key, so renaming a member changes the key that
        /// is read.
        /// </summary>
        IPromise<string> Get(SettingPrivateKey key);
        IPromise<string> Get(SettingSharedKey key);
        /// <summary>
        /// Takes any key, unchecked against the enums.
        /// </summary>
        IPromise<string> GetPrivate(string key);
        IPromise<string> GetShared(string key);

        /// <summary>
        /// Written under the member's name, as Get reads it.
        /// </summary>
        IPromise Set(SettingPrivateKey key, string value);
        IPromise Set(SettingSharedKey key, string value);
        IPromise SetPrivate(string key, string value);
        IPromise SetShared(string key, string value);

        IPromise Delete(SettingPrivateKey key);
        IPromise Delete(SettingSharedKey key);
        IPromise DeletePrivate(string key);
        IPromise DeleteShared(string key);
    }
}
