using IxvoNo.Common.Promises;
using IxvoNo.DTS;

namespace IxvoNo.Interfaces
{
    /// <summary>
    /// the server's language packs (the UI's localizer is Legacy.ILocalization)
    /// </summary>
    public interface ILocalization
    {
        IPromise<string[]> GetAll();
        /// <summary>
        /// Returns all key and value pairs of one pack; pack ids are as GetAll returns them.
        /// </summary>
        IPromise<KeyValuePairs> GetById(string languagePackId);
        IPromise SetTranslation(string languagePackId, string key, string value);
        /// <summary>
        /// Removes one key from the pack and leaves the rest as they are.
        /// </summary>
        IPromise DeleteTranslation(string languagePackId, string key);
    }
}
