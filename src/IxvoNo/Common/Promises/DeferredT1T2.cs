/*
 * Promise resolved with two values. Both are stored before settling, so two-argument Done
 * callbacks receive them together.
 */
using System;

namespace IxvoNo.Common.Promises
{
    public class Deferred<T1, T2> : DeferredBase, IPromise<T1, T2>
    {
        private T1 value1;
        private T2 value2;

        public void Resolve(T1 value1, T2 value2)
        {
            this.value1 = value1;
            this.value2 = value2;
            SettleResolved();
        }

        public void Reject(Exception ex) => SettleRejected(ex);

        public void Reject() => SettleRejected(null);

        public IPromise<T1, T2> Done(Action<T1, T2> onResolved)
        {
            // Queued and late callbacks read the fields when they run, after Resolve has set them.
            AddResolved(() => onResolved(value1, value2));
            return this;
        }

        /// <summary>
        /// Returns IPromise, so a two-argument Done cannot be chained after this, Fail or Always.
        /// </summary>
        public IPromise Done(Action onResolved)
        {
            AddResolved(onResolved);
            return this;
        }

        public IPromise Fail(Action<Exception> onRejected)
        {
            AddRejected(onRejected);
            return this;
        }

        public IPromise Fail(Action onRejected) => Fail(_ => onRejected());

        public IPromise Always(Action onCompleted)
        {
            AddResolved(onCompleted);
            AddRejected(_ => onCompleted());
            return this;
        }

        /// <summary>
        /// next receives neither value.
        /// </summary>
        public IPromise Then(Func<IPromise> next) => ThenInternal(next);
    }
}
