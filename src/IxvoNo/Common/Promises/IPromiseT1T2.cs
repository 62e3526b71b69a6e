using System;

namespace IxvoNo.Common.Promises
{
    /// <summary>
    /// a promise resolved with two values
    /// </summary>
    public interface IPromise<T1, T2> : IPromise
    {
        /// <summary>
        /// Receives both values in the order they were passed to Resolve.
        /// </summary>
        IPromise<T1, T2> Done(Action<T1, T2> onResolved);
    }
}
