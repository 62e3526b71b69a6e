/*
 * Serves the product list and the summary report config through promises, with one smart cache for
 * each so that a repeat read can resolve at once from memory and an offline read can fall back to
 * the cache's disk copy. Reads check memory first, then ask the server, save a successful answer,
 * and use the disk copy only when the server call fails with DisconnectException. Writes go to the
 * server first and patch the cached list or config only after that call succeeds. GetById and
 * GetCustomizedName build on the two read methods rather than calling the server directly.
 */
using System;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.Configuration;
using IxvoNo.DTS;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Interfaces;

namespace IxvoNo.Data.Modules
{
    public class Products : IProducts
    {
        private readonly Data data;
        /// <summary>
        /// Holds the full product list. Add, Edit and Delete patch it in place after a successful
        /// server call instead of reloading it.
        /// </summary>
        private readonly ISmartCacheSingle<ProductsList> productsListCache;
        /// <summary>
        /// Holds the summary report config that GetCustomizedName takes product names and sizes
        /// from.
        /// </summary>
        private readonly ISmartCacheSingle<SummaryReportConfig> summaryReportConfigCache;

        /// <summary>
        /// When true, product reads behave as if the server were unreachable, and product writes
        /// skip the server and change only the local cache. The summary report config methods do
        /// not consult it.
        /// </summary>
        private readonly bool blockServerProductsAndCategoriesUpdate;

        public Products(Data data, ILocalCache localCache)
        {
            this.data = data;

            // True only when a TestTools entry loads from the local cache and has the switch set.
            // With no entry it stays false and the server is used normally.
            blockServerProductsAndCategoriesUpdate = localCache.Typed.TryLoad(out TestTools testTools) && testTools.blockServerProductsAndCategoriesUpdate;

            productsListCache = localCache.CreateSmartCacheSingleJson<ProductsList>("products_list.json");
            summaryReportConfigCache = localCache.CreateSmartCacheSingleJson<SummaryReportConfig>("products_summary_report_config.json");
        }

        public IPromise<ProductsList> GetAll()
        {
            // A list already in memory resolves synchronously with no server round trip.
            if (productsListCache.TryLoadFromMemory(out var products))
            {
                return Deferred<ProductsList>.Resolved(products);
            }

            var resultPromise = Deferred<ProductsList>.GetFromPool();

            // With the block on, the request is replaced by a rejected DisconnectException, so the
            // Fail branch below serves the disk copy just as it would when offline.
            var getFromServer = blockServerProductsAndCategoriesUpdate ? Deferred<ProductsList>.Rejected(new DisconnectException()) : data.ServerAPI.GetProducts();
            getFromServer
            .Done(serverProducts =>
            {
                // Saving before resolving means the next call, and any patch made by Add, Edit or
                // Delete, starts from this fresh list.
                productsListCache.Save(serverProducts);
                resultPromise.Resolve(serverProducts);
            })
            .Fail(ex =>
            {
                // Only a disconnect falls back to disk. Any other server error, or a disconnect
                // with nothing on disk, rejects with the original exception.
                if (ex is DisconnectException && productsListCache.TryLoadFromDisk(out var cachedProducts))
                {
                    resultPromise.Resolve(cachedProducts);
                    return;
                }

                resultPromise.Reject(ex);
            });

            return resultPromise;
        }

        /// <summary>
        /// Scans the list from GetAll and resolves with the first entry whose id matches. No match
        /// rejects with NotFoundException, and a failure of GetAll passes through unchanged.
        /// </summary>
        public IPromise<ProductsList.ProductInfo> GetById(Guid productId)
        {
            var resultPromise = Deferred<ProductsList.ProductInfo>.GetFromPool();

            GetAll()
            .Done(list =>
            {
                foreach (var productInfo in list.products)
                {
                    if (productInfo.id == productId)
                    {
                        resultPromise.Resolve(productInfo);
                        return;
                    }
                }

                resultPromise.Reject(new NotFoundException());
            })
            .Fail(ex =>
            {
                resultPromise.Reject(ex);
            });

            return resultPromise;
        }

        public IPromise Add(ProductsList.ProductInfo product)
        {
            // After the server accepts the product, Set drops any cached entry with that id and
            // appends the new one, so adding an existing id replaces it rather than duplicating
            // it. If the server call fails, the cache is left as it was and the returned promise
            // carries the failure.
            var serverPromise = blockServerProductsAndCategoriesUpdate ? Deferred.Resolved() : data.ServerAPI.AddProduct(product);
            serverPromise.Done(() =>
            {
                productsListCache.Edit(list =>
                {
                    Set(ref list, product);
                    return list;
                });
            });

            return serverPromise;
        }

        public IPromise Edit(ProductsList.ProductInfo product)
        {
            // Uses the same upsert as Add, so editing an id that is not cached simply appends it.
            var serverPromise = blockServerProductsAndCategoriesUpdate ? Deferred.Resolved() : data.ServerAPI.EditProduct(product);
            serverPromise.Done(() =>
            {
                productsListCache.Edit(list =>
                {
                    Set(ref list, product);
                    return list;
                });
            });

            return serverPromise;
        }

        public IPromise Delete(Guid productId)
        {
            // The cached entries for this id are removed only after the server confirms the
            // deletion, or at once when the test block is on.
            var serverPromise = blockServerProductsAndCategoriesUpdate ? Deferred.Resolved() : data.ServerAPI.DeleteProduct(productId);
            serverPromise.Done(() =>
            {
                productsListCache.Edit(list =>
                {
                    Delete(ref list, productId);
                    return list;
                });
            });

            return serverPromise;
        }

        /// <summary>
        /// Follows the same memory, server, then disk-on-disconnect order as GetAll, but always
        /// sends the request to the server when memory is empty.
        /// </summary>
        public IPromise<SummaryReportConfig> GetSummaryReportConfig()
        {
            if (summaryReportConfigCache.TryLoadFromMemory(out var cfg))
            {
                return Deferred<SummaryReportConfig>.Resolved(cfg);
            }

            var resultPromise = Deferred<SummaryReportConfig>.GetFromPool();

            data.ServerAPI.GetSummaryReportConfig()
            .Done(serverCfg =>
            {
                summaryReportConfigCache.Save(serverCfg);
                resultPromise.Resolve(serverCfg);
            })
            .Fail(ex =>
            {
                if (ex is DisconnectException && summaryReportConfigCache.TryLoadFromDisk(out var cachedCfg))
                {
                    resultPromise.Resolve(cachedCfg);
                    return;
                }

                resultPromise.Reject(ex);
            });

            return resultPromise;
        }

        /// <summary>
        /// Takes the config's name and appends its metric or imperial size, matched to the unit
        /// family. Example: name "Pipe" with sizeMetric "20 mm" and unit Meter resolves to "Pipe 20
        /// mm"; with an empty sizeMetric it resolves to "Pipe". Products missing from the config
        /// fall back to the product list's name.
        /// </summary>
        public IPromise<string> GetCustomizedName(Guid productId, MeasurementUnit unit)
        {
            var result = Deferred<string>.GetFromPool();

            GetSummaryReportConfig()
            .Done(cfg =>
            {
                if (cfg.TryGetProductById(productId, out var productConfig))
                {
                    switch (unit)
                    {
                        case MeasurementUnit.Metric: case MeasurementUnit.Centimeter: case MeasurementUnit.Meter:
                            if (!string.IsNullOrEmpty(productConfig.sizeMetric))
                            {
                                result.Resolve($"{productConfig.name} {productConfig.sizeMetric}");
                                return;
                            }
                            break;
                        case MeasurementUnit.Imperial: case MeasurementUnit.Feet: case MeasurementUnit.InchFractional:
                            if (!string.IsNullOrEmpty(productConfig.sizeImperial))
                            {
                                result.Resolve($"{productConfig.name} {productConfig.sizeImperial}");
                                return;
                            }
                            break;
                    }

                    // Reached when the unit is in neither group or the matching size string is
                    // empty.
                    result.Resolve(productConfig.name);
                    return;
                }

                GetByAndResolveName();
            })
            .Fail(ex =>
            {
                // A NotFoundException while loading the config is treated like a product absent
                // from the config and falls back to the product list. Other errors reject.
                if (ex is NotFoundException)
                {
                    GetByAndResolveName();
                    return;
                }

                result.Reject(ex);
            });

            // Captures result and productId. Its GetById rejection, such as NotFoundException for
            // an unknown id, becomes the final result.
            void GetByAndResolveName()
            {
                GetById(productId)
                .Done(productInfo => result.Resolve(productInfo.name))
                .Fail(ex => result.Reject(ex));
            }

            return result;
        }

        /// <summary>
        /// The cache is saved only after the server accepts the config, so a failed request leaves
        /// the previously cached config in place.
        /// </summary>
        public IPromise SetSummaryReportConfig(SummaryReportConfig summaryReportConfig)
        {
            var promise = data.ServerAPI.SetSummaryReportConfig(summaryReportConfig);
            promise.Done(() => summaryReportConfigCache.Save(summaryReportConfig));
            return promise;
        }

        /// <summary>
        /// Walks backwards so RemoveAt never shifts an entry still to be checked, and removes every
        /// match rather than just the first. Example: ids [A, B, A] with A removed: i=2 drops A,
        /// i=1 keeps B, i=0 drops A, leaving [B].
        /// </summary>
        private static void Delete(ref ProductsList productsList, Guid productId)
        {
            var products = productsList.products;
            for (var i = products.Count - 1; i >= 0; i--)
            {
                var product = products[i];
                if (product.id == productId)
                {
                    products.RemoveAt(i);
                }
            }
        }

        private static void Set(ref ProductsList productsList, ProductsList.ProductInfo productInfo)
        {
            // Clearing the id first keeps at most one entry per id, and the updated product ends
            // up last in the list.
            Delete(ref productsList, productInfo.id);
            productsList.products.Add(productInfo);
        }
    }
}
