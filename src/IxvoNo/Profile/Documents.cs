/*
 * Serves the current team's documents from the data layer and remembers, per user, the last opened
 * document in the local cache. The remote operations need a logged-in Profile and read the team
 * from Profile.CurrentTeamInfo. Documents live under clients, so a team with no client gets a
 * default one created on demand. DocumentLock is a flag that only SetDocumentLock changes.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.DTS;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Interfaces;


namespace IxvoNo.Profile
{

    class Documents : IUserDocuments
    {

        public IStatefulEvent<bool> DocumentLock { get { return documentLock; } }


        readonly Profile profile;
        readonly IData data;
        readonly ILocalCacheTyped localCacheTyped;
        StatefulEventInt<bool> documentLock = StatefulEventInt.Create(false);


        internal Documents(Profile profile, IData data, ILocalCache localCache)
        {
            this.profile = profile;
            this.data = data;
            this.localCacheTyped = localCache.Typed;
        }
    
    
        public IPromise<GuidSerializable> GetClientIdForNewDocuments()
        {
            // Checked first, since CurrentTeamInfo holds an empty TeamInfo while no one is logged
            // in.
            if (!profile.UserExists.Value)
            {
                return Deferred<GuidSerializable>.Rejected(new Exception("must be logged in to create documents"));
            }

            var currentTeamInfo = profile.CurrentTeamInfo.Value;
            // The team's first client is reused for every new document. A client is created only
            // when the list is null or empty.
            if (currentTeamInfo.clientIds != null && currentTeamInfo.clientIds.Count > 0)
            {
                return Deferred<GuidSerializable>.Resolved(currentTeamInfo.clientIds[0]);
            }

            // The client id is generated here, so the same id can be linked to the team and
            // returned to the caller.
            var client = new ClientCreationKit
            {
                id = Guid.NewGuid(),
                contactInfo = "Default",
                contactName = "Default",
                logoId = new Guid(),
                name = "Default"
            };
            var result = Deferred<GuidSerializable>.GetFromPool();
            // Adding the client and linking it to the team run in sequence. The id is returned
            // only after both succeed, and either failure rejects the result.
            data.Clients.Add(client)
            .Then(() =>
            {
                return data.Teams.AddClient(currentTeamInfo.id, client.id, false);
            })
            .Done(() =>
            {
                result.Resolve(client.id);
            })
            .Fail(ex => result.Reject(ex));

            return result;
        }
    
        public IPromise<List<ClientInfo.Document>> GetAll(bool forceRequestToServer)
        {
            if (!profile.UserExists.Value)
            {
                return Deferred<List<ClientInfo.Document>>.Rejected(new Exception("must be logged in to create documents"));
            }

            var currentTeamInfo = profile.CurrentTeamInfo.Value;
            // A team with no clients yields an empty list rather than an error.
            if (currentTeamInfo.clientIds == null || currentTeamInfo.clientIds.Count == 0)
            {
                return Deferred<List<ClientInfo.Document>>.Resolved(new List<ClientInfo.Document>());
            }

            var documents = new List<ClientInfo.Document>();
            var promises = new List<IPromise>();
            // Each client is fetched on its own. Documents are appended in the order the fetches
            // resolve, not in the order of clientIds.
            foreach (var clientId in currentTeamInfo.clientIds)
            {
                var p = data.Clients.Get(clientId, forceRequestToServer);
                p.Done(client =>
                {
                    documents.AddRange(client.documents);
                });
                promises.Add(p);
            }

            var result = Deferred<List<ClientInfo.Document>>.GetFromPool();
            // The collected list is handed out only after every fetch resolves; a failure rejects
            // the result with that error.
            Deferred.All(promises)
            .Done(() =>
            {
                result.Resolve(documents);
            })
            .Fail(ex =>
            {
                result.Reject(ex);
            });
            return result;
        }

        public void SetDocumentLock(bool documentLockState)
        {
            documentLock.Set(documentLockState);
        }
    
        public IPromise<DocumentInfo> GetLastOpenedDocument()
        {
            var lastOpenedDocumentInfo = default(LastOpenedDocumentInfo);
            // A cached record written for another user is ignored, so switching accounts never
            // reopens someone else's document.
            if (localCacheTyped.TryLoad(out lastOpenedDocumentInfo) && lastOpenedDocumentInfo.userId == profile.CurrentUserInfo.Value.id)
            {
                return data.Documents.Get(lastOpenedDocumentInfo.docId);
            }
            else
            {
                return Deferred<DocumentInfo>.Rejected(new NotFoundException());
            }
        }

        public void SetLastOpenedDocument(DocumentInfo documentInfo)
        {
            // The record is tied to the current user's id, so GetLastOpenedDocument can ignore it
            // after an account switch.
            var lastOpenedDocumentInfo = new LastOpenedDocumentInfo
            {
                userId = profile.CurrentUserInfo.Value.id,
                docId = documentInfo.id
            };
            localCacheTyped.Save(lastOpenedDocumentInfo);
        }
    }
}
