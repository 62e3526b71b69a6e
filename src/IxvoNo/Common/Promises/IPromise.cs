using System;

namespace IxvoNo.Common.Promises
{
    /// <summary>
    /// result of an operation that completes later: either resolved or rejected with an exception
    /// </summary>
    public interface IPromise
    {
        /// <summary>
        /// Each method returns a promise so that calls can be chained.
        /// </summary>
        IPromise Done(Action onResolved);
        IPromise Fail(Action<Exception> onRejected);
        /// <summary>
        /// For handlers that don't need the exception.
        /// </summary>
        IPromise Fail(Action onRejected);
        IPromise Always(Action onCompleted);

        /// <summary>
        /// starts the next operation when this one is resolved; the returned promise completes with the next one
        /// </summary>
        IPromise Then(Func<IPromise> next);
    }

    /// <summary>
    /// Promise carrying a value. The new members re-declare the base ones so chained calls keep the
    /// typed return.
    /// </summary>
    public interface IPromise<T> : IPromise
    {
        IPromise<T> Done(Action<T> onResolved);
        new IPromise<T> Done(Action onResolved);
        new IPromise<T> Fail(Action<Exception> onRejected);
        new IPromise<T> Fail(Action onRejected);
        new IPromise<T> Always(Action onCompleted);
    }
}
