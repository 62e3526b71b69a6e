using System;
using IxvoNo.Common.LogHelper;
using IxvoNo.Interfaces;

namespace IxvoNo.LocalCache
{
    /// <summary>
    /// one entry per type, as JSON in a file named after the type
    /// </summary>
    public class LocalCacheTyped : ILocalCacheTyped
    {
        private readonly LocalCacheCustom files;

        public LocalCacheTyped(LocalCacheCustom files)
        {
            this.files = files;
        }

        public bool TryLoad<T>(out T value)
        {
            value = default(T);
            byte[] bytes;
            if (!files.TryLoad(GetFileName<T>(), out bytes))
            {
                return false;
            }
            try
            {
                value = LocalCache.FromJson<T>(bytes);
                return true;
            }
            catch (Exception ex)
            {
                Collector.LogWarning(this, string.Format("can't read {0}: {1}", GetFileName<T>(), ex.Message));
                return false;
            }
        }

        public void Save<T>(T value)
        {
            files.Save(GetFileName<T>(), LocalCache.ToJson(value));
        }

        public void Update<T>(Func<T, T> edit)
        {
            T value;
            if (TryLoad(out value))
            {
                Save(edit(value));
            }
        }

        public void Delete<T>()
        {
            files.Delete(GetFileName<T>());
        }

        private static string GetFileName<T>()
        {
            return typeof(T).FullName + ".json";
        }
    }
}
