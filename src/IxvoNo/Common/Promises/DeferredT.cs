/*
 * Promise with one value: Resolve stores the value and then settles, so typed Done callbacks,
 * queued or added later, all receive it. It also implements IPromise explicitly by forwarding to
 * its typed methods, so one instance serves both interfaces.
 */
using System;

namespace IxvoNo.Common.Promises
{
    public class Deferred<T> : DeferredBase, IPromise<T>
    {
        /// <summary>
        /// Holds default(T) until Resolve; typed callbacks run only after that.
        /// </summary>
        private T value;

        public static Deferred<T> GetFromPool() => new Deferred<T>();

        public static IPromise<T> Resolved(T value)
        {
            var result = new Deferred<T>();
            result.Resolve(value);
            return result;
        }

        public static IPromise<T> Rejected(Exception ex)
        {
            var result = new Deferred<T>();
            result.Reject(ex);
            return result;
        }

        public void Resolve(T value)
        {
            // Stored before settling because SettleResolved runs the queued callbacks, which read
            // it.
            this.value = value;
            SettleResolved();
        }

        public void Reject(Exception ex) => SettleRejected(ex);

        public void Reject() => SettleRejected(null);

        public IPromise<T> Done(Action<T> onResolved)
        {
            AddResolved(() => onResolved(value));
            return this;
        }

        public IPromise<T> Done(Action onResolved)
        {
            AddResolved(onResolved);
            return this;
        }

        public IPromise<T> Fail(Action<Exception> onRejected)
        {
            AddRejected(onRejected);
            return this;
        }

        public IPromise<T> Fail(Action onRejected) => Fail(_ => onRejected());

        public IPromise<T> Always(Action onCompleted)
        {
            AddResolved(onCompleted);
            AddRejected(_ => onCompleted());
            return this;
        }

        /// <summary>
        /// The chained promise carries no value, and next takes no argument.
        /// </summary>
        public IPromise Then(Func<IPromise> next) => ThenInternal(next);

        /// <summary>
        /// Explicit forwarding gives IPromise callers the same behavior as the typed methods.
        /// </summary>
        IPromise IPromise.Done(Action onResolved) => Done(onResolved);
        IPromise IPromise.Fail(Action<Exception> onRejected) => Fail(onRejected);
        IPromise IPromise.Fail(Action onRejected) => Fail(onRejected);
        IPromise IPromise.Always(Action onCompleted) => Always(onCompleted);
    }
}
