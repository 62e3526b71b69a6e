using System;
using IxvoNo.Interfaces;

namespace IxvoNo.LocalCache
{
    /// <summary>
    /// one value kept in memory and in its file: a multi cache of a single key
    /// </summary>
    public class SmartCacheSingle<T> : ISmartCacheSingle<T>
    {
        private const string key = "";

        private readonly SmartCacheMulti<T> cache;

        public SmartCacheSingle(SmartCacheMulti<T> cache)
        {
            this.cache = cache;
        }

        public bool TryLoadFromMemory(out T value)
        {
            return cache.TryLoadFromMemory(key, out value);
        }

        public bool TryLoadFromDisk(out T value)
        {
            return cache.TryLoadFromDisk(key, out value);
        }

        public void Save(T value)
        {
            cache.Save(key, value);
        }

        public void Edit(Func<T, T> edit)
        {
            cache.Edit(key, edit);
        }

        public bool ExistsOnDisk()
        {
            return cache.ExistsOnDisk(key);
        }
    }
}
