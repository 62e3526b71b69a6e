using IxvoNo.Common.StatefulEvent;

namespace IxvoNo.Interfaces
{
    /// <summary>
    /// Watches the requests made through IServerAPI.
    /// </summary>
    public interface IServerAPIMonitor
    {
        /// <summary>
        /// more than one request waits for its answer
        /// </summary>
        IStatefulEvent<bool> IsBusy { get; }

        /// <summary>
        /// share of the current run of requests already answered, 0 to 1
        /// </summary>
        IStatefulEvent<float> SyncProgress { get; }
    }
}
