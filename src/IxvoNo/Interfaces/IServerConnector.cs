using System;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.Configuration;
using IxvoNo.DTS.Enums;

namespace IxvoNo.Interfaces
{
    /// <summary>
    /// the connection to the server: its state, the API over it and the monitor of its traffic
    /// </summary>
    public interface IServerConnector
    {
        /// <summary>
        /// a message failed for a reason other than a lost connection
        /// </summary>
        event Action<Exception> OnMessageException;

        IStatefulEvent<bool> NewMailAvailable { get; }
        /// <summary>
        /// Every change is raised, so listeners can follow connects and drops.
        /// </summary>
        IStatefulEvent<ConnectionState> State { get; }

        /// <summary>
        /// messages wait on disk to be sent once logged in
        /// </summary>
        IStatefulEvent<bool> HasDeferredData { get; }

        /// <summary>
        /// Its calls may wait on disk while logged out; HasDeferredData tells when any do.
        /// </summary>
        IServerAPI API { get; }
        /// <summary>
        /// Reports how busy this API is and how far the current run of requests has got.
        /// </summary>
        IServerAPIMonitor APIMonitor { get; }

        /// <summary>
        /// starts connecting; the local cache must be initialised first
        /// </summary>
        void Init(int sessionId, GlobalConfig globalCfg, ClientConfig clientCfg, ILocalCache localCache);

        /// <summary>
        /// connects now rather than at the next scheduled attempt, when disconnected
        /// </summary>
        void TryConnect();
    }
}
