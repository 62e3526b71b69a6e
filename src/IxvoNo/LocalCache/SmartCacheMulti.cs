using System;
using System.Collections.Generic;
using IxvoNo.Common.LogHelper;
using IxvoNo.Interfaces;

namespace IxvoNo.LocalCache
{
    /// <summary>
    /// values by key, kept in memory and each in its own file
    /// </summary>
    public class SmartCacheMulti<T> : ISmartCacheMulti<T>
    {
        private readonly Dictionary<string, T> memory = new Dictionary<string, T>();
        private readonly LocalCacheCustom files;
        private readonly string fileNamePattern;
        private readonly Func<T, byte[]> toBytes;
        private readonly Func<byte[], T> fromBytes;
        private Action<T> destructor;

        public SmartCacheMulti(LocalCacheCustom files, string fileNamePattern, Func<T, byte[]> toBytes, Func<byte[], T> fromBytes)
        {
            this.files = files;
            this.fileNamePattern = fileNamePattern;
            this.toBytes = toBytes;
            this.fromBytes = fromBytes;
        }

        public bool TryLoadFromMemory(string key, out T value)
        {
            return memory.TryGetValue(key, out value);
        }

        public bool TryLoadFromDisk(string key, out T value)
        {
            if (memory.TryGetValue(key, out value))
            {
                return true;
            }

            byte[] bytes;
            if (!files.TryLoad(GetFileName(key), out bytes))
            {
                return false;
            }
            try
            {
                value = fromBytes(bytes);
            }
            catch (Exception ex)
            {
                Collector.LogWarning(this, string.Format("can't read {0}: {1}", GetFileName(key), ex.Message));
                return false;
            }
            memory[key] = value;
            return true;
        }

        public void Save(string key, T value)
        {
            memory[key] = value;
            files.Save(GetFileName(key), toBytes(value));
        }

        public void Edit(string key, Func<T, T> edit)
        {
            T value;
            if (TryLoadFromDisk(key, out value))
            {
                Save(key, edit(value));
            }
        }

        public void Delete(string key)
        {
            T value;
            if (memory.Remove(key, out value) && destructor != null)
            {
                destructor(value);
            }
            files.Delete(GetFileName(key));
        }

        public bool ExistsOnDisk(string key)
        {
            return files.Exists(GetFileName(key));
        }

        public void CacheInMemoryOnly(string key, T value)
        {
            memory[key] = value;
        }

        public void SetObjectDestructor(Action<T> destructor)
        {
            this.destructor = destructor;
        }

        public void ClearMemoryCache()
        {
            if (destructor != null)
            {
                foreach (T value in memory.Values)
                {
                    destructor(value);
                }
            }
            memory.Clear();
        }

        private string GetFileName(string key)
        {
            return string.Format(fileNamePattern, key);
        }
    }
}
