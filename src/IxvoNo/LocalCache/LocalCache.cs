/*
 * Builds the disk caches over two folders. A typed store sits on its own LocalCacheCustom, and a
 * shared LocalCacheCustom backs every smart cache made here. Init must run first, because the
 * properties and factories read the fields it sets. JSON caches turn values into UTF-8 JSON with
 * JsonUtility, and binary caches use the converters the caller passes in.
 */
using System;
using System.IO;
using System.Text;
using IxvoNo.Configuration;
using IxvoNo.Interfaces;
using UnityEngine;

namespace IxvoNo.LocalCache
{
    /// <summary>
    /// what the program keeps between runs: typed entries in GlobalConfig.typedCacheFolder, files and smart caches in
    /// GlobalConfig.customCacheFolder, both under Application.persistentDataPath
    /// </summary>
    public class LocalCache : MonoBehaviour, ILocalCache
    {
        /// <summary>
        /// This stays null until Init runs.
        /// </summary>
        public ILocalCacheTyped Typed
        {
            get { return typed; }
        }
        private LocalCacheTyped typed;

        /// <summary>
        /// This also stays null until Init runs, and it is the same instance that the smart caches
        /// made below write through.
        /// </summary>
        public ILocalCacheCustom Custom
        {
            get { return custom; }
        }
        private LocalCacheCustom custom;

        public void Init(GlobalConfig globalConfig)
        {
            // The typed store gets its own LocalCacheCustom on the typed folder, separate from
            // Custom.
            typed = new LocalCacheTyped(new LocalCacheCustom(Path.Combine(Application.persistentDataPath, globalConfig.typedCacheFolder)));
            custom = new LocalCacheCustom(Path.Combine(Application.persistentDataPath, globalConfig.customCacheFolder));
        }

        public ISmartCacheSingle<T> CreateSmartCacheSingleJson<T>(string fileName)
        {
            // A single cache is a multi cache that uses fileName as its pattern, wrapped in
            // SmartCacheSingle.
            return new SmartCacheSingle<T>(new SmartCacheMulti<T>(custom, fileName, ToJson, FromJson<T>));
        }

        public ISmartCacheMulti<T> CreateSmartCacheMultiJson<T>(string fileNamePattern)
        {
            return new SmartCacheMulti<T>(custom, fileNamePattern, ToJson, FromJson<T>);
        }

        public ISmartCacheMulti<T> CreateSmartCacheMultiBinary<T>(string fileNamePattern, Func<T, byte[]> toBytes, Func<byte[], T> fromBytes)
        {
            return new SmartCacheMulti<T>(custom, fileNamePattern, toBytes, fromBytes);
        }

        /// <summary>
        /// These two methods are the converters for both JSON factories, and FromJson reverses
        /// ToJson.
        /// </summary>
        internal static byte[] ToJson<T>(T value)
        {
            return Encoding.UTF8.GetBytes(JsonUtility.ToJson(value));
        }

        internal static T FromJson<T>(byte[] bytes)
        {
            return JsonUtility.FromJson<T>(Encoding.UTF8.GetString(bytes));
        }
    }
}
