using System;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.DTS;

namespace IxvoNo.Interfaces
{
    public interface IDocuments
    {
        /// <summary>
        /// Carries the id of the deleted document.
        /// </summary>
        event Action<GuidSerializable> OnDeleted;

        IPromise<DocumentInfo> Get(Guid documentId, bool forceUpdateFromServer = false);
        IPromise Create(Guid clientId, Guid documentId);
        IPromise Delete(Guid clientId, Guid documentId);

        /// <summary>
        /// whether the document can be opened offline; kept up to date while changes wait to be sent
        /// </summary>
        IStatefulEvent<DocumentAvailability> GetAvailability(Guid documentId);

        IPromise<DocumentRevisionInfo> GetRevision(Guid revisionId);
        IPromise<DocumentRevisionInfo> GetRevisionByDocumentId(Guid documentId);
        /// <summary>
        /// Needs the client as well as the document; IServerAPI.SaveDocumentRevision takes the
        /// document alone.
        /// </summary>
        IPromise SaveRevision(Guid clientId, Guid documentId, DocumentRevisionInfo revisionInfo);
        /// <summary>
        /// True when the revision can be read without the server, so the document can open offline.
        /// </summary>
        bool RevisionAvailableInCache(Guid revisionId);
    }
}
