/*
 * Keeps a persistent queue of requests to be sent later and replays them to the server one at a
 * time while connected. Each enqueued request's raw bytes go to a local cache file under a
 * generated name. The ordered list of names (QueueIndex) is saved as a typed cache entry, so the
 * queue survives restarts and is reloaded in Init. Sending starts when the connector enters
 * Connected or when a message is enqueued, and each response or failure settles the head entry
 * before moving on to the next. TransmitQueue publishes the queue length and IsSendingData whether
 * a message is in flight.
 */
using System;
using System.Collections.Generic;
using IxvoNo.API.Messages;
using IxvoNo.Common.Promises;
using IxvoNo.Common.LogHelper;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Interfaces;
using UnityEngine;

namespace IxvoNo.ServerConnector
{
    public class DeferredSender : MonoBehaviour
    {
        public IStatefulEvent<int> TransmitQueue
        {
            get { return transmitQueue; }
        }
        private readonly StatefulEventInt<int> transmitQueue = StatefulEventInt.Create(0);

        public IStatefulEvent<bool> IsSendingData
        {
            get { return isSendingData; }
        }
        private readonly StatefulEventInt<bool> isSendingData = StatefulEventInt.Create(false);

        private ServerConnector serverConnector;
        private ILocalCache localCache;

        /// <summary>
        /// Serializable so the typed cache can store it. fileNames is oldest-first, and
        /// GetNextFileName and RemoveNext assume it is not empty.
        /// </summary>
        [Serializable]
        private class QueueIndex
        {
            [SerializeField]
            private List<string> fileNames = new List<string>();

            public int QueueLength
            {
                get { return fileNames.Count; }
            }

            public string GetNextFileName()
            {
                return fileNames[0];
            }

            public void Add(string fileName)
            {
                fileNames.Add(fileName);
            }

            public void RemoveNext()
            {
                fileNames.RemoveAt(0);
            }
        }

        private QueueIndex queueIndex;

        public void Init(ServerConnector serverConnector, ILocalCache localCache)
        {
            this.serverConnector = serverConnector;
            this.localCache = localCache;

            if (!localCache.Typed.TryLoad(out queueIndex))
            {
                queueIndex = new QueueIndex();
            }
            // Publishes the restored length so listeners see pending data from a previous run
            // before anything is sent.
            transmitQueue.Set(queueIndex.QueueLength);

            serverConnector.State.OnValueChanged += ConnectionState_OnValueChanged;
            // Called once by hand with the current state because the handler only fires on later
            // changes; if the connector is already Connected, draining starts at once.
            ConnectionState_OnValueChanged(serverConnector.State.Value);
        }

        private void ConnectionState_OnValueChanged(ConnectionState state)
        {
            if (state == ConnectionState.Connected)
            {
                TrySendNext();
            }
            else
            {
                // Leaving Connected clears the in-flight flag so the next Connected transition can
                // start a new send.
                isSendingData.Set(false);
            }
        }

        private void TrySendNext()
        {
            // Only one message is in flight at a time. The success and failure handlers clear this
            // flag before calling back in here.
            if (isSendingData.Value)
            {
                return;
            }

            if (serverConnector.State.Value != ConnectionState.Connected)
            {
                return;
            }

            if (queueIndex.QueueLength == 0)
            {
                return;
            }

            SendNextNow();
        }

        private void SendNextNow()
        {
            isSendingData.Set(true);
            string nextFileName = queueIndex.GetNextFileName();
            DeferredMessage nextMessage;
            if (!TryGetMessage(nextFileName, out nextMessage))
            {
                NextMessageFail(new Exception("fail to load deferred message from file " + nextFileName));
                return;
            }

            // SendNow is used instead of ServerConnector.Send. While Connected, Send waits for
            // this very queue to empty, so going through it would never send the head.
            serverConnector.SendNow(nextMessage);
            nextMessage.Promise.Done(NextMessageSuccess);
            nextMessage.Promise.Fail(ex =>
            {
                // A server reply that the entry already exists counts as delivered, so the head is
                // dropped instead of being retried.
                if (ex is AlreadyExistsException)
                {
                    NextMessageSuccess();
                }
                else
                {
                    NextMessageFail(ex);
                }
            });
        }

        public void Enqueue(BaseMessage deferredMessage)
        {
            string fileName = GenerateFileName(deferredMessage);
            queueIndex.Add(fileName);
            // Bytes are saved before the index is saved, so a stored index only names files whose
            // content was written first.
            localCache.Custom.Save(fileName, deferredMessage.Request.GetRawContent());
            localCache.Typed.Save(queueIndex);
            transmitQueue.Set(queueIndex.QueueLength);

            if (!isSendingData.Value)
            {
                TrySendNext();
            }
        }

        private bool TryGetMessage(string fileName, out DeferredMessage message)
        {
            byte[] messageBytes;
            if (localCache.Custom.TryLoad(fileName, out messageBytes))
            {
                message = new DeferredMessage(messageBytes);
                return true;
            }
            message = null;
            return false;
        }

        private void NextMessageSuccess()
        {
            RemoveNextMessage();
            isSendingData.Set(false);
            TrySendNext();
        }

        private void NextMessageFail(Exception ex)
        {
            // A failure while still Connected drops the head and logs it. A failure caused by
            // losing the connection keeps the head, so it is sent again after reconnecting.
            if (serverConnector.State.Value == ConnectionState.Connected)
            {
                RemoveNextMessage();
                Collector.LogException(ex);
            }
            isSendingData.Set(false);
            TrySendNext();
        }

        /// <summary>
        /// Deletes the head's stored bytes, then removes and persists its index entry and
        /// republishes the length.
        /// </summary>
        private void RemoveNextMessage()
        {
            string nextFileName = queueIndex.GetNextFileName();
            localCache.Custom.Delete(nextFileName);
            queueIndex.RemoveNext();
            localCache.Typed.Save(queueIndex);
            transmitQueue.Set(queueIndex.QueueLength);
        }

        private static string GenerateFileName(BaseMessage message)
        {
            // Example: opCode 5 yields deferred_5_ followed by a new GUID, so two messages with
            // the same opCode never share a file.
            return string.Format("deferred_{0}_{1}", message.Request.opCode, Guid.NewGuid());
        }
    }
}
