/*
 * Tracks how much of the outgoing request traffic has been answered, and publishes a busy flag and
 * a 0-to-1 progress value. It does this only in response to change events from the connector's
 * queue and the deferred sender. Two counters persist between events and are reset once nothing is
 * pending: the requests seen in the current burst and the responses seen in it.
 */
using System;
using IxvoNo.Interfaces;
using IxvoNo.Common.StatefulEvent;

namespace IxvoNo.ServerConnector
{
    public class APIMonitor : IServerAPIMonitor
    {
        public IStatefulEvent<bool> IsBusy
        {
            get
            {
                return isBusy;
            }
        }

        public IStatefulEvent<float> SyncProgress
        {
            get
            {
                return syncProgress;
            }
        }

        private StatefulEventInt<bool> isBusy = StatefulEventInt.Create(false);
        private StatefulEventInt<float> syncProgress = StatefulEventInt.Create(0.0f);
        
        private int requestsInARow;
        private int responsesInARow;

        private ServerConnector serverConnector;
        private DeferredSender deferredSender;

        internal APIMonitor(ServerConnector serverConnector, DeferredSender deferredSender)
        {
            this.serverConnector = serverConnector;
            this.deferredSender = deferredSender;
            
            // Every source funnels into one recalculation, so the value each event carries is
            // ignored and all queues are re-read.
            serverConnector.TransmitQueue.OnValueChanged += (q) => OnTransmitQueueChanged();
            deferredSender.TransmitQueue.OnValueChanged += (q) => OnTransmitQueueChanged();
            deferredSender.IsSendingData.OnValueChanged += (q) => OnTransmitQueueChanged();
        }
        
        private void OnTransmitQueueChanged()
        {
            // The deferred queue counts only while it is actively sending, so items it is merely
            // holding do not mark the monitor busy.
            var localQueue = serverConnector.TransmitQueue.Value + (deferredSender.IsSendingData.Value ? deferredSender.TransmitQueue.Value : 0);
            var remoteQueue = requestsInARow - responsesInARow;
            
            // messages have arrived
            if (localQueue == 0)
            {
                requestsInARow = 0;
                responsesInARow = 0;
                syncProgress.Set(1);
            }
            
            // messages have transmitted
            else if (localQueue > remoteQueue)
            {
                // The queue grew beyond what is outstanding, so new requests were sent, e.g.
                // responses 2 and local 3 give requests 5 and progress 0.4.
                requestsInARow = responsesInARow + localQueue;
                syncProgress.Set((float)responsesInARow / requestsInARow);
            }
            
            // responses have arrived
            else if (localQueue < remoteQueue)
            {
                // The queue shrank, so replies arrived, e.g. requests 5 and local 1 give responses
                // 4 and progress 0.8; equal queues leave the counters unchanged.
                responsesInARow = requestsInARow - localQueue;
                syncProgress.Set((float)responsesInARow / requestsInARow);
            }
            
            // A single pending item does not count as busy.
            isBusy.Set(localQueue > 1);
        }
        
        internal string GetInfo()
        {
            return String.Format("busy: {0}, progress: {1} ({2}/{3})", isBusy.Value, syncProgress.Value, requestsInARow, responsesInARow);
        }
    }
}
