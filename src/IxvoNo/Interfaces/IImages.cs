/*
 * Gets, posts and locally caches images by id. PrepareImages and AvailableInCache work on a whole
 * set of ids at once.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;

namespace IxvoNo.Interfaces
{
    public interface IImages
    {
        IPromise<Image> Get(Guid imageId);
        IPromise Post(Image image);
        void CacheLocal(Image image);
        IPromise PrepareImages(HashSet<Guid> imageIds);
        bool AvailableInCache(HashSet<Guid> imageIds);
    }
}
