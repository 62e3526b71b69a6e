/*
 * Product source that exposes its busy state and download progress, and asynchronously provides
 * product prefabs, thumbnails, bundle ids, preparation and offline checks by product Guid.
 */
using IxvoNo.Common.Promises;
using IxvoNo.Interfaces.Legacy;
using IxvoNo.SceneControllers;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IxvoNo.RootInterfaces
{
    public interface IProductsBank : IProductsProvider
    {
        event Action<bool> OnBusyStateChanged;

        bool IsBusyNow { get; }

        event Action OnDownloadProgressChanged;
        /// <summary>
        /// Progress is nullable and pairs with OnDownloadProgressChanged, the same way IsBusyNow
        /// pairs with OnBusyStateChanged.
        /// </summary>
        float? CurrentDownloadProgress { get; }

        IPromise<ProductController> GetProductPrefab(Guid productId);
        IPromise<Texture2D> GetProductThumbnail(Guid productId);
        IPromise<List<string>> GetAllAvailableBundleIds();
        IPromise PrepareProducts(List<Guid> productIds);
        IPromise<bool> CheckOfflineAvailability(List<Guid> productIds);
    }
}
