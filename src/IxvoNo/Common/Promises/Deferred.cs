/*
 * Non-generic promise. The producer keeps the Deferred and settles it once with Resolve or Reject,
 * while consumers get it as IPromise and attach callbacks, each attaching method returning the
 * same instance for chaining. Static helpers build already-settled promises and join several with
 * All.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxvoNo.Common.Promises
{
    public class Deferred : DeferredBase, IPromise
    {
        /// <summary>
        /// Creates a new instance on every call; nothing is reused.
        /// </summary>
        public static Deferred GetFromPool() => new Deferred();

        public static IPromise Resolved() => new Deferred().Resolve();

        public static IPromise Rejected(Exception ex)
        {
            var result = new Deferred();
            result.Reject(ex);
            return result;
        }

        /// <summary>
        /// resolved when every promise is resolved, rejected with the first failure
        /// </summary>
        public static IPromise All(IEnumerable<IPromise> promises)
        {
            var list = promises.ToList();
            var result = new Deferred();
            int remaining = list.Count;
            // With no promises there would be no callback left to resolve the result, so it
            // resolves at once.
            if (remaining == 0)
                return result.Resolve();
            foreach (var promise in list)
            {
                promise
                    .Done(() =>
                    {
                        // Counts down once per success, so with three promises the third resolve
                        // reaches zero. IsPending blocks a resolve after an earlier failure, which
                        // would otherwise throw as a second settle.
                        if (--remaining == 0 && result.IsPending)
                            result.Resolve();
                    })
                    .Fail(ex =>
                    {
                        // Only the first failure settles the result; later ones are ignored.
                        if (result.IsPending)
                            result.Reject(ex);
                    });
            }
            return result;
        }

        public static IPromise All(params IPromise[] promises) => All((IEnumerable<IPromise>)promises);

        public IPromise Resolve()
        {
            SettleResolved();
            return this;
        }

        public void Reject(Exception ex) => SettleRejected(ex);

        public void Reject() => SettleRejected(null);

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

        public IPromise Then(Func<IPromise> next) => ThenInternal(next);
    }
}
