/*
 * Caches client records per client id in a JSON-backed smart cache and fetches them from the
 * server on a miss. Add saves a record built from the creation kit once the server accepts it. The
 * internal document handlers patch a cached client's document list locally, without any server
 * call.
 */
using System;
using IxvoNo.Common.Serialization;
using IxvoNo.Interfaces;
using IxvoNo.DTS;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Common.Promises;

namespace IxvoNo.Data.Modules
{
	public class Clients : IClients
	{
		private readonly Data data;
		private readonly ISmartCacheMulti<ClientInfo> clientsCache;

		public Clients(Data data, ILocalCache localCache)
		{
			this.data = data;

			clientsCache = localCache.CreateSmartCacheMultiJson<ClientInfo>("client-{0}.json");
		}

		public IPromise<ClientInfo> Get(Guid clientId, bool forceUpdateFromServer)
		{
			// Forcing an update skips the memory copy and also the disk fallback below, so a
			// forced read either returns server data or fails.
			if (!forceUpdateFromServer && clientsCache.TryLoadFromMemory(clientId.ToString(), out ClientInfo memory)) return Deferred<ClientInfo>.Resolved(memory);

			var resultPromise = Deferred<ClientInfo>.GetFromPool();

			data.ServerAPI.GetClient(clientId)
				.Done(clientInfo =>
				{
					clientsCache.Save(clientId.ToString(), clientInfo);
					resultPromise.Resolve(clientInfo);
				})
				.Fail(ex =>
				{
					if (!forceUpdateFromServer && ex is DisconnectException && clientsCache.TryLoadFromDisk(clientId.ToString(), out ClientInfo disk)) resultPromise.Resolve(disk);
					else resultPromise.Reject(ex);
				});

			return resultPromise;
		}

		public IPromise Add(ClientCreationKit client)
		{
			IPromise promise = data.ServerAPI.AddClient(client);
			promise.Done(() =>
			{
				var info = new ClientInfo(client);
				clientsCache.Save(client.id.ToString(), info);
			});
			return promise;
		}

		internal void HandleDocumentCreation(GuidSerializable clientId, GuidSerializable documentId)
		{
			// Stamps the entry with the current UTC time in Unix seconds, narrowed to uint for the
			// document record.
			long creationTime = ((DateTimeOffset)DateTime.UtcNow).ToUnixTimeSeconds();
			clientsCache.Edit(clientId.ToString(), client =>
			{
				client.documents.Add(new ClientInfo.Document(documentId, (uint)creationTime));
				return client;
			});
		}

		internal void HandleDocumentUpdate(GuidSerializable clientId, GuidSerializable documentId, DocumentRevisionInfo revisionInfo)
		{
			long creationTime = ((DateTimeOffset)DateTime.UtcNow).ToUnixTimeSeconds();
			clientsCache.Edit(clientId.ToString(), client =>
			{
				// Removing all existing entries for the document first means an update leaves a
				// single entry that carries the current time and the revision's name.
				client.documents.RemoveAll(x => x.id == documentId);
				client.documents.Add(new ClientInfo.Document(documentId, (uint)creationTime, revisionInfo.Data.Name));
				return client;
			});
		}

		internal void HandleDocumentDeletion(GuidSerializable clientId, GuidSerializable documentId)
		{
			clientsCache.Edit(clientId.ToString(), client =>
			{
				client.documents.RemoveAll(x => x.id == documentId);
				return client;
			});
		}
	}
}
