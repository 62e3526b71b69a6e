using System.Collections.Generic;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.DTS;

namespace IxvoNo.Interfaces
{
    /// <summary>
    /// the signed-in user's documents: those of their team's clients
    /// </summary>
    public interface IUserDocuments
    {
        /// <summary>
        /// The lock state that SetDocumentLock sets; listeners hear each change.
        /// </summary>
        IStatefulEvent<bool> DocumentLock { get; }

        /// <summary>
        /// the team's first client, or a "Default" client made for the team when it has none
        /// </summary>
        IPromise<GuidSerializable> GetClientIdForNewDocuments();

        /// <summary>
        /// Returns the documents of the team's clients; with forceRequestToServer the server is
        /// asked even when they are cached.
        /// </summary>
        IPromise<List<ClientInfo.Document>> GetAll(bool forceRequestToServer = false);
        void SetDocumentLock(bool documentLockState);
        /// <summary>
        /// Returns the document that SetLastOpenedDocument last kept.
        /// </summary>
        IPromise<DocumentInfo> GetLastOpenedDocument();
        void SetLastOpenedDocument(DocumentInfo documentInfo);
    }
}
