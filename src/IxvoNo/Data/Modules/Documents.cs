/*
 * Keeps document and revision records in local caches behind server calls, and tracks an
 * availability state per document for offline use. Reads try the in-memory cache, then the server,
 * and on a DisconnectException fall back to the copy on disk. Create and SaveRevision first add
 * the document id to a pending-changes list saved to disk and mark its availability Restricted.
 * When the server connector reports it no longer has deferred data, that list is cleared and each
 * listed document's availability is worked out again. Availability comes only from disk: the
 * document, its latest revision and every image and product that revision references must all be
 * cached.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.DTS;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Interfaces;
using UnityEngine;

namespace IxvoNo.Data.Modules
{
    public class Documents : IDocuments
    {
        private readonly Data data;
        private readonly ISmartCacheMulti<DocumentInfo> documentsCache;
        private readonly ISmartCacheMulti<DocumentRevisionInfo> documentRevisionsCache;
        private readonly ISmartCacheSingle<GuidsList> documentPendingChanges;
        /// <summary>
        /// One availability event per document id, created lazily by GetAvailability. Other methods
        /// only update entries that already exist, so nothing is computed for documents no caller
        /// has asked about.
        /// </summary>
        private readonly Dictionary<Guid, StatefulEventInt<DocumentAvailability>> documentAvailabilities;
        
        /// <summary>
        /// Starts with a no-op handler, so the Invoke in Delete works when there are no
        /// subscribers.
        /// </summary>
        public event Action<GuidSerializable> OnDeleted = documentId => {};
        
        [Serializable]
        private struct GuidsList
        {
            public List<GuidSerializable> list;
        }
        

        public Documents(Data data, ILocalCache localCache)
        {
            this.data = data;
            
            documentRevisionsCache = localCache.CreateSmartCacheMultiJson<DocumentRevisionInfo>("document-revision-{0}.json");
            documentsCache = localCache.CreateSmartCacheMultiJson<DocumentInfo>("document-{0}.json");
            documentPendingChanges = localCache.CreateSmartCacheSingleJson<GuidsList>("document-pending-changes.json");
            documentAvailabilities = new Dictionary<Guid, StatefulEventInt<DocumentAvailability>>();

            // The pending list must exist on disk before any Edit or TryLoadFromDisk reads it, so
            // an empty list is written the first time.
            if (!documentPendingChanges.ExistsOnDisk())
            {
                documentPendingChanges.Save(new GuidsList { list = new List<GuidSerializable>()});
            }
            
            data.ServerConnector.HasDeferredData.OnValueChanged += HasDeferredData_OnValueChanged;
            // Called once with the current value, so if nothing is deferred at construction, ids
            // already in the disk list are cleared straight away.
            HasDeferredData_OnValueChanged(data.ServerConnector.HasDeferredData.Value);
        }

        private void HasDeferredData_OnValueChanged(bool hasDeferredData)
        {
            // Only the change to false counts as all pending changes submitted; a change to true
            // does nothing.
            if (hasDeferredData == false)
            {
                OnPendingChangesSubmit();
            }
        }
        

        public IPromise<DocumentInfo> Get(Guid documentId, bool forceUpdateFromServer)
        {
            DocumentInfo docInfo;

            // With forceUpdateFromServer false a memory hit is returned at once; with it true the
            // server is always asked.
            if (!forceUpdateFromServer && documentsCache.TryLoadFromMemory(documentId.ToString(), out docInfo))
            {
                return Deferred<DocumentInfo>.Resolved(docInfo);
            }

            var resultPromise = Deferred<DocumentInfo>.GetFromPool();
            
            data
                .ServerAPI
                .GetDocument(documentId)
                .Done(documentInfo =>
                {
                    documentsCache.Save(documentId.ToString(), documentInfo);
                    resultPromise.Resolve(documentInfo);
                })
                .Fail(ex =>
                {
                    // Disk fallback applies only to unforced reads that failed by disconnect; a
                    // forced read, or any other error, rejects with the server exception. Example:
                    // Get(id, true) while offline rejects even when document-{id}.json is on disk.
                    if (forceUpdateFromServer == false && ex is DisconnectException && documentsCache.TryLoadFromDisk(documentId.ToString(), out DocumentInfo cachedDocumentInfo))
                    {
                        resultPromise.Resolve(cachedDocumentInfo);
                    }
                    else
                    {
                        resultPromise.Reject(ex);
                    }
                });

            return resultPromise;
        }

        public IPromise Create(Guid clientId, Guid documentId)
        {
            // The id goes on the pending list before the server call, so availability reads
            // Restricted while the request runs. It stays listed even if the request fails, until
            // the connector next reports no deferred data.
            OnPendingChangesAdd(documentId);
            
            var promise = data.ServerAPI.AddDocument(clientId, documentId);

            promise.Done(() =>
            {
                // The cache entry is built locally from the id rather than fetched back from the
                // server.
                DocumentInfo docInfo = new DocumentInfo(documentId);
                documentsCache.Save(documentId.ToString(), docInfo);

                data.ClientsInt.HandleDocumentCreation(clientId, documentId);
            });

            return promise;
        }

        public IPromise Delete(Guid clientId, Guid documentId)
        {
            // Deletion does not touch the pending list; cache and clients change only after the
            // server confirms. Only the document entry is removed, and cached revision files stay
            // on disk.
            var promise = data.ServerAPI.DeleteDocument(documentId);
            
            promise.Done(() =>
            {
                documentsCache.Delete(documentId.ToString());
                
                data.ClientsInt.HandleDocumentDeletion(clientId, documentId);
                
                // Subscribers are told after the cache entry is gone and clients have been
                // notified.
                OnDeleted.Invoke(documentId);
            });

            return promise;
        }

        public IStatefulEvent<DocumentAvailability> GetAvailability(Guid documentId)
        {
            // Repeated calls for the same id return the same event object, so all listeners share
            // one state.
            if (documentAvailabilities.TryGetValue(documentId, out var documentAvailability))
            {
                return documentAvailability;
            }

            // Starts as Undefined and is set at once from the disk state, including the pending
            // check.
            documentAvailability = StatefulEventInt.CreateEnum(DocumentAvailability.Undefined);
            documentAvailabilities.Add(documentId, documentAvailability);
            
            documentAvailability.Set(GetDocumentAvailability(documentId, applyDocumentPendingChangesCheck: true));

            return documentAvailability;
        }

        public IPromise<DocumentRevisionInfo> GetRevision(Guid revisionId)
        {
            DocumentRevisionInfo revision;

            // Unlike Get there is no force flag: a memory hit returns at once and a disconnect
            // always falls back to the disk copy.
            if (documentRevisionsCache.TryLoadFromMemory(revisionId.ToString(), out revision))
            {
                return Deferred<DocumentRevisionInfo>.Resolved(revision);
            }

            var resultPromise = Deferred<DocumentRevisionInfo>.GetFromPool();
            
            data
                .ServerAPI
                .GetDocumentRevision(revisionId)
                .Done(documentRevisionInfo =>
                {
                    documentRevisionsCache.Save(revisionId.ToString(), documentRevisionInfo);
                    resultPromise.Resolve(documentRevisionInfo);
                })
                .Fail(ex =>
                {
                    if (ex is DisconnectException && documentRevisionsCache.TryLoadFromDisk(revisionId.ToString(), out DocumentRevisionInfo cachedDocumentRevisionInfo))
                    {
                        resultPromise.Resolve(cachedDocumentRevisionInfo);
                    }
                    else
                    {
                        resultPromise.Reject(ex);
                    }
                });

            return resultPromise;
        }

        /// <summary>
        /// Resolves the document (cache allowed), then its latest revision. A document without
        /// revisions rejects with NotFoundException, and a failure in either step passes its
        /// exception through.
        /// </summary>
        public IPromise<DocumentRevisionInfo> GetRevisionByDocumentId(Guid documentId)
        {
            var resultPromise = Deferred<DocumentRevisionInfo>.GetFromPool();

            Get(documentId, false).Done(documentInfo =>
            {
                if (documentInfo.HasRevisions == false)
                {
                    resultPromise.Reject(new NotFoundException());
                    return;
                }
                
                GetRevision(documentInfo.GetLatestRevisionId()).Done(revision =>
                {
                    if (documentAvailabilities.TryGetValue(documentId, out var documentAvailability))
                    {
                        // Fetching the revision may have just written it to disk, so an
                        // availability event that already exists is recomputed before the promise
                        // resolves.
                        documentAvailability.Set(GetDocumentAvailability(documentId, applyDocumentPendingChangesCheck: true));
                    }

                    resultPromise.Resolve(revision);
                }).Fail(ex =>
                {
                    resultPromise.Reject(ex);
                });
            }).Fail(ex =>
            {
                resultPromise.Reject(ex);
            });

            return resultPromise;
        }

        public IPromise SaveRevision(Guid clientId, Guid documentId, DocumentRevisionInfo revisionInfo)
        {
            // Same pending-list step as Create, taken before the request.
            OnPendingChangesAdd(documentId);
            
            var promise = data.ServerAPI.SaveDocumentRevision(documentId, revisionInfo);

            promise.Done(() =>
            {
                // The revision file is written before the document entry records the revision id.
                documentRevisionsCache.Save(revisionInfo.id.ToString(), revisionInfo);

                documentsCache.Edit(documentId.ToString(), document =>
                {
                    document.hasMyRevisions = true;
                    document.revisions.Add(revisionInfo.id);
                    
                    return document;
                });

                data.ClientsInt.HandleDocumentUpdate(clientId, documentId, revisionInfo);
            });

            return promise;
        }
        
        public bool RevisionAvailableInCache(Guid revisionId)
        {
            // Checks the disk copy only.
            return documentRevisionsCache.ExistsOnDisk(revisionId.ToString());
        }
        
        private void OnPendingChangesAdd(Guid documentId)
        {
            documentPendingChanges.Edit(documentsList =>
            {
                // Ids are appended without a duplicate check, so two saves list a document twice.
                // Contains and the submit loop both cope with repeats.
                documentsList.list.Add(documentId);

                return documentsList;
            });

            // Only existing events are set here; a later GetAvailability reaches the same result
            // through its pending check.
            if (documentAvailabilities.TryGetValue(documentId, out var documentAvailability))
            {
                documentAvailability.Set(DocumentAvailability.Restricted);
            }
        }

        private void OnPendingChangesSubmit()
        {
            // The clear happens inside this Edit, so the disk list still holds these ids while the
            // loop runs. That is why the pending check is switched off when recomputing.
            documentPendingChanges.Edit(documentsList =>
            {
                foreach (GuidSerializable documentId in documentsList.list)
                {
                    if (documentAvailabilities.TryGetValue(documentId, out var documentAvailability))
                    {
                        documentAvailability.Set(GetDocumentAvailability(documentId, applyDocumentPendingChangesCheck: false));
                    }
                }

                documentsList.list.Clear();

                return documentsList;
            });
        }

        
        /// <summary>
        /// Checks run in a fixed order and the first match decides. Pending gives Restricted. A
        /// document missing on disk gives NotAvailable. A document with no revisions gives
        /// Available. A missing latest revision, image or product gives NotAvailable, and passing
        /// every check gives Available. Example: a cached document whose cached latest revision
        /// references one image not on disk gives NotAvailable.
        /// </summary>
        private DocumentAvailability GetDocumentAvailability(Guid documentId, bool applyDocumentPendingChangesCheck)
        {
            // If the pending list cannot be loaded, this check is skipped rather than reporting
            // Restricted.
            if (applyDocumentPendingChangesCheck && documentPendingChanges.TryLoadFromDisk(out GuidsList docPendingChanges) && docPendingChanges.list.Contains(documentId))
            {
                return DocumentAvailability.Restricted;
            }
            
            if (!documentsCache.TryLoadFromDisk(documentId.ToString(), out DocumentInfo document))
            {
                return DocumentAvailability.NotAvailable;
            }
                
            if (document.HasRevisions == false)
            {
                return DocumentAvailability.Available;
            }
                
            if (!documentRevisionsCache.TryLoadFromDisk(document.GetLatestRevisionId().ToString(), out DocumentRevisionInfo revision))
            {
                return DocumentAvailability.NotAvailable;
            }

            var imagesAvailable = data.ImagesInt.AvailableInCache(revision.Data.GetAllReferencedImages());

            if (!imagesAvailable)
            {
                return DocumentAvailability.NotAvailable;
            }
                    
            var productsAvailable = data.ProductsProvider.AvailableInCache(revision.Data.GetAllReferencedProducts());

            if (!productsAvailable)
            {
                return DocumentAvailability.NotAvailable;
            }

            return DocumentAvailability.Available;

        }

    }
}
