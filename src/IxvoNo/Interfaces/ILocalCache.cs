using System;
using IxvoNo.Configuration;

namespace IxvoNo.Interfaces
{
    /// <summary>
    /// what the program keeps on disk between runs, under Application.persistentDataPath
    /// </summary>
    public interface ILocalCache
    {
        /// <summary>
        /// Typed keeps one entry per type, while Custom keeps raw bytes by file name.
        /// </summary>
        ILocalCacheTyped Typed { get; }
        ILocalCacheCustom Custom { get; }

        /// <summary>
        /// Must run before any smart cache is made. For example, a multi cache with pattern
        /// "img_{0}.bin" keeps key "a1" in img_a1.bin.
        /// </summary>
        void Init(GlobalConfig globalConfig);

        /// <summary>
        /// a single value in the file fileName, as JSON
        /// </summary>
        ISmartCacheSingle<T> CreateSmartCacheSingleJson<T>(string fileName);

        /// <summary>
        /// values by key, each in the file fileNamePattern with {0} replaced by the key, as JSON
        /// </summary>
        ISmartCacheMulti<T> CreateSmartCacheMultiJson<T>(string fileNamePattern);

        /// <summary>
        /// values by key, each in the file fileNamePattern with {0} replaced by the key, as the given bytes
        /// </summary>
        ISmartCacheMulti<T> CreateSmartCacheMultiBinary<T>(string fileNamePattern, Func<T, byte[]> toBytes, Func<byte[], T> fromBytes);
    }
}
