/*
 * Provides the list of language packs and the key-value translations in each, caching both as
 * JSON. Reads return the in-memory copy when present; otherwise they ask the server and save the
 * answer. On a DisconnectException they fall back to the copy on disk. Setting or deleting a
 * translation goes to the server first and changes the cached pack only after it succeeds.
 */
using System;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Interfaces;

namespace IxvoNo.Data.Modules
{
    public class Localization : ILocalization
    {
        private readonly Data data;
        private readonly ISmartCacheSingle<LocalizationsList> localizationsList;
        private readonly ISmartCacheMulti<KeyValuePairs> localizationPacks;
        
        /// <summary>
        /// Shared by the pack cache and GetCacheFileName, so both build names from the same
        /// pattern.
        /// </summary>
        private const string localizationFileNamePattern = "localizations_{0}.json";
        
        [Serializable]
        private struct LocalizationsList
        {
            public string[] localizations;

            public LocalizationsList(string[] localizations)
            {
                this.localizations = localizations;
            }
        }
        
        
        public Localization(Data data, ILocalCache localCache)
        {
            this.data = data;

            localizationsList = localCache.CreateSmartCacheSingleJson<LocalizationsList>("localizations_all.json");
            localizationPacks = localCache.CreateSmartCacheMultiJson<KeyValuePairs>(localizationFileNamePattern);
        }
        

        public IPromise<string[]> GetAll()
        {
            // There is no force flag: once the list is in memory, GetAll never asks the server
            // again.
            if (localizationsList.TryLoadFromMemory(out LocalizationsList localizations))
            {
                return Deferred<string[]>.Resolved(localizations.localizations);
            }

            var resultPromise = Deferred<string[]>.GetFromPool();
            
            data
                .ServerAPI
                .GetLanguagePacks()
                .Done(localizations =>
                {
                    localizationsList.Save(new LocalizationsList(localizations));
                    resultPromise.Resolve(localizations);
                })
                .Fail(ex =>
                {
                    // Only a disconnect falls back to disk. Any other error, or a missing cached
                    // list, rejects with the server error.
                    if (ex is DisconnectException && localizationsList.TryLoadFromDisk(out LocalizationsList list))
                    {
                        resultPromise.Resolve(list.localizations);
                    }
                    else
                    {
                        resultPromise.Reject(ex);
                    }
                });

            return resultPromise;
        }
        
        public IPromise<KeyValuePairs> GetById(string languagePackId)
        {
            KeyValuePairs languagePack;

            // Each pack is cached under its own id, so packs load and fall back independently.
            if (localizationPacks.TryLoadFromMemory(languagePackId, out languagePack))
            {
                return Deferred<KeyValuePairs>.Resolved(languagePack);
            }

            var resultPromise = Deferred<KeyValuePairs>.GetFromPool();
            
            data
                .ServerAPI
                .GetTranslations(languagePackId)
                .Done(pack =>
                {
                    localizationPacks.Save(languagePackId, pack);
                    resultPromise.Resolve(pack);
                })
                .Fail(ex =>
                {
                    // Same fallback rule as GetAll, applied per pack.
                    if (ex is DisconnectException && localizationPacks.TryLoadFromDisk(languagePackId, out KeyValuePairs cachedLanguagePack))
                    {
                        resultPromise.Resolve(cachedLanguagePack);
                    }
                    else
                    {
                        resultPromise.Reject(ex);
                    }
                });

            return resultPromise;
        }

        public IPromise SetTranslation(string languagePackId, string key, string value)
        {
            // If the server call fails, the cached pack is left unchanged.
            var promise = data.ServerAPI.SetTranslation(languagePackId, key, value);

            promise.Done(() =>
            {
                // update local cache when succeeded
                localizationPacks.Edit(languagePackId, pack =>
                {
                    pack.Set(key, value);
                    
                    return pack;
                });
            });

            return promise;
        }

        public IPromise DeleteTranslation(string languagePackId, string key)
        {
            // Same order as SetTranslation: the cached pack loses the key only after the server
            // confirms.
            var promise = data.ServerAPI.DeleteTranslation(languagePackId, key);

            promise.Done(() =>
            {
                // update local cache when succeeded
                localizationPacks.Edit(languagePackId, pack =>
                {
                    pack.Delete(key);
                    
                    return pack;
                });
            });

            return promise;
        }
        
        
        /// <summary>
        /// Builds the cache file name for a pack from the shared pattern, e.g. "en" gives
        /// "localizations_en.json".
        /// </summary>
        public static string GetCacheFileName(string languagePackId)
        {
            return string.Format(localizationFileNamePattern, languagePackId);
        }

    }
}
