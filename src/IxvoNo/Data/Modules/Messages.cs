/*
 * Caches the inbox as one JSON file: the ids of all messages plus the messages fetched so far.
 * GetAll refreshes the id list from the server, and GetById adds single messages to the fetched
 * list. Both fall back to the disk copy on a DisconnectException. Delete removes a message from
 * both lists after the server confirms. Send goes straight to the server and leaves the cache as
 * it is.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Interfaces;

namespace IxvoNo.Data.Modules
{
    public class Messages : IMessages
    {
        private readonly Data data;
        private readonly ISmartCacheSingle<Inbox> inboxCache;
        
        public Messages(Data data, ILocalCache localCache)
        {
            this.data = data;
            inboxCache = localCache.CreateSmartCacheSingleJson<Inbox>("inbox.json");
        }

        public IPromise<Guid[]> GetAll(bool forceUpdateFromServer)
        {
            // The memory copy is used unless a refresh is forced.
            if (!forceUpdateFromServer && inboxCache.TryLoadFromMemory(out Inbox messages))
            {
                return Deferred<Guid[]>.Resolved(GuidSerializable.ConvertArray(messages.allMessages));
            }

            var resultPromise = Deferred<Guid[]>.GetFromPool();
            
            data
                .ServerAPI
                .GetMessagesList()
                .Done(messagesList =>
                {
                    // the inbox is written whole here: an absent cache can't be edited
                    inboxCache.TryLoadFromDisk(out Inbox inbox);
                    // Only the id list is replaced. Messages already loaded are kept, and an empty
                    // list is made if none is stored.
                    inbox.allMessages = GuidSerializable.ConvertArray(messagesList);
                    inbox.loadedMessages = inbox.loadedMessages ?? new List<Inbox.Message>();
                    inboxCache.Save(inbox);
                    resultPromise.Resolve(messagesList);
                })
                .Fail(ex =>
                {
                    // A forced refresh never falls back to disk; it rejects even when an inbox
                    // file exists.
                    if (forceUpdateFromServer == false && ex is DisconnectException && inboxCache.TryLoadFromDisk(out Inbox cachedMessages))
                    {
                        resultPromise.Resolve(GuidSerializable.ConvertArray(cachedMessages.allMessages));
                    }
                    else
                    {
                        resultPromise.Reject(ex);
                    }
                });

            return resultPromise;
        }
        
        public IPromise<Inbox.Message> GetById(Guid messageId)
        {
            // Only messages already in the loaded list are returned without a server call. An id
            // present only in allMessages still needs a request.
            if (inboxCache.TryLoadFromMemory(out Inbox messages))
            {
                foreach (Inbox.Message message in messages.loadedMessages)
                {
                    if (message.id == messageId)
                    {
                        return Deferred<Inbox.Message>.Resolved(message);
                    }
                }
            }

            var resultPromise = Deferred<Inbox.Message>.GetFromPool();
            
            data
                .ServerAPI
                .GetMessage(messageId)
                .Done(message =>
                {
                    inboxCache.Edit(inbox =>
                    {
                        // Appended without checking for an earlier copy of the same id.
                        inbox.loadedMessages.Add(message);
                        return inbox;
                    });
                    resultPromise.Resolve(message);
                })
                .Fail(ex =>
                {
                    if (ex is DisconnectException && inboxCache.TryLoadFromDisk(out Inbox cachedLoadedMessages))
                    {
                        // On disconnect the disk copy is searched. If the message is not there,
                        // the promise rejects with the server's exception.
                        foreach (Inbox.Message message in cachedLoadedMessages.loadedMessages)
                        {
                            if (message.id == messageId)
                            {
                                resultPromise.Resolve(message);
                                return;
                            }
                        }
                    }

                    resultPromise.Reject(ex);
                });

            return resultPromise;
        }
        
        public IPromise Send(
            Guid messageId,
            Guid[] recipients,
            string text)
        {
            // The inbox cache is not updated here.
            return data.ServerAPI.SendMessage(messageId, recipients, text);
        }

        public IPromise Delete(Guid messageId)
        {
            var promise = data.ServerAPI.DeleteMessage(messageId);
            
            promise.Done(() =>
            {
                inboxCache.Edit(inbox =>
                {
                    // Every copy of the id is removed from both lists, and only after the server
                    // confirms; a failed delete leaves the cache untouched.
                    inbox.loadedMessages.RemoveAll(x => x.id == messageId);
                    inbox.allMessages = Array.FindAll(inbox.allMessages, x => x != messageId);
                    return inbox;
                });
            });
            
            return promise;
        }
    }
}
