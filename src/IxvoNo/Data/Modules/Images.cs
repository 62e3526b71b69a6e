/*
 * Loads image textures by id from a disk-backed texture cache or from the server. Downloads are
 * cached as PNG bytes, and textures the cache drops are destroyed. Get shares one server promise
 * per id among concurrent callers, and PrepareImages requests a whole set at once.
 * AvailableInCache reports whether every id has a file on disk.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common;
using IxvoNo.Common.Extensions;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Interfaces;
using UnityEngine;

namespace IxvoNo.Data.Modules
{
    public class Images : IImages
    {
        /// <summary>
        /// An id equal to this is treated as no image: Get rejects it and PrepareImages skips it.
        /// </summary>
        private readonly Guid nullImageId;
        private readonly Data data;
        private readonly ISmartCacheMulti<Texture2D> texturesCache;

        /// <summary>
        /// Tracks only pending server requests; Always removes an entry whether the request
        /// succeeds or fails.
        /// </summary>
        private readonly Dictionary<Guid, IPromise<Image>> requestsInProgress = new Dictionary<Guid, IPromise<Image>>();

        
        public Images(Data data, ILocalCache localCache)
        {
            this.data = data;
            
            texturesCache = localCache.CreateSmartCacheMultiBinary<Texture2D>("texture_{0}.png", TextureToBytes, BytesToTexture);
            texturesCache.SetObjectDestructor(TextureDestructor);
        }

        public IPromise<Image> Get(Guid imageId)
        {
            if (imageId == nullImageId)
            {
                return Deferred<Image>.Rejected(new NotFoundException("empty image"));
            }
            
            if (requestsInProgress.ContainsKey(imageId))
            {
                return requestsInProgress[imageId];
            }

            // A cache hit returns a new Image wrapping the cached texture with no server call.
            if (texturesCache.TryLoadFromDisk(imageId.ToString(), out Texture2D imageTexture))
            {
                return Deferred<Image>.Resolved(new Image { id = imageId, texture = imageTexture});
            }

            var promise = data.ServerAPI.GetImage(imageId);
            requestsInProgress.Add(imageId, promise);
            
            promise.Done(image => texturesCache.Save(imageId.ToString(), image.texture));
            promise.Always(() => requestsInProgress.Remove(imageId));
            
            return promise;
        }

        public IPromise Post(Image image)
        {
            // Cached locally before the upload, and kept even if the upload fails.
            texturesCache.Save(image.id.ToString(), image.texture);
            
            return data.ServerAPI.PostImage(image);
        }

        public void CacheLocal(Image image)
        {
            // Memory only, and AvailableInCache checks disk, so such images count as missing
            // there.
            texturesCache.CacheInMemoryOnly(image.id.ToString(), image.texture);
        }
        
        public IPromise PrepareImages(HashSet<Guid> imageIds)
        {
            List<IPromise> promises = new List<IPromise>();
            
            foreach (Guid imageId in imageIds)
            {
                if (imageId != nullImageId)
                {
                    promises.Add(Get(imageId));
                }
            }
            
            // Combines the individual Get promises into one.
            return Deferred.All(promises);
        }
        
        public bool AvailableInCache(HashSet<Guid> imageIds)
        {
            // An empty set returns true.
            foreach (Guid imageId in imageIds)
            {
                if (!texturesCache.ExistsOnDisk(imageId.ToString()))
                {
                    return false;
                }
            }

            return true;
        }

        internal void ClearMemoryCache()
        {
            texturesCache.ClearMemoryCache();
        }

        private static byte[] TextureToBytes(Texture2D texture)
        {
            return texture.ToBytesPNG();
        }
        
        private static Texture2D BytesToTexture(byte[] bytes)
        {
            return Texture2DExtensions.FromBytes("texture-from-cache", bytes);
        }

        private static void TextureDestructor(Texture2D texture)
        {
            // Unity's overloaded null check also treats an already destroyed texture as null, so
            // it is not destroyed twice.
            if (texture != null)
            {
                LogHelper.Collector.LogWarning(texture, $"destroying: {texture.name} ({texture.width}x{texture.height})");
                
                GameObject.Destroy(texture);

                // Releases assets left without references after the destroy.
                Resources.UnloadUnusedAssets();
            }
        }

    }
}
