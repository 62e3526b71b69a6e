/*
 * Settles a promise at most once, from Pending to Resolved or Rejected, and runs callbacks in the
 * order they were added. While pending, callbacks wait in one list per outcome. After settling, a
 * callback for the other outcome is dropped.
 */
using System;
using System.Collections.Generic;

namespace IxvoNo.Common.Promises
{
    /// <summary>
    /// state and callbacks shared by Deferred and Deferred&lt;T&gt;. Callbacks added after the promise is settled run at once
    /// </summary>
    public abstract class DeferredBase
    {
        protected enum State { Pending, Resolved, Rejected }

        protected State state = State.Pending;
        /// <summary>
        /// Set when rejecting and never null after that.
        /// </summary>
        protected Exception rejection;

        private List<Action> onResolved = new List<Action>();
        private List<Action<Exception>> onRejected = new List<Action<Exception>>();

        public bool IsPending => state == State.Pending;

        protected void AddResolved(Action callback)
        {
            if (state == State.Pending)
                onResolved.Add(callback);
            else if (state == State.Resolved)
                Invoke(callback);
        }

        protected void AddRejected(Action<Exception> callback)
        {
            if (state == State.Pending)
                onRejected.Add(callback);
            else if (state == State.Rejected)
                Invoke(() => callback(rejection));
        }

        protected void SettleResolved()
        {
            // A second settle throws, for example "promise is already Resolved".
            if (state != State.Pending)
                throw new InvalidOperationException($"promise is already {state}");
            state = State.Resolved;
            var callbacks = onResolved;
            // The lists are swapped out before running. A callback that adds another then gets it
            // run at once, since the state is already final, instead of changing the list being
            // looped over.
            Clear();
            foreach (var callback in callbacks)
                Invoke(callback);
        }

        protected void SettleRejected(Exception ex)
        {
            if (state != State.Pending)
                throw new InvalidOperationException($"promise is already {state}");
            state = State.Rejected;
            // The rejection is never null, so Fail handlers always receive an exception.
            rejection = ex ?? new Exception("promise rejected");
            var callbacks = onRejected;
            Clear();
            foreach (var callback in callbacks)
                Invoke(() => callback(rejection));
        }

        protected IPromise ThenInternal(Func<IPromise> next)
        {
            var result = new Deferred();
            // If next throws, the result rejects with that exception. A null promise from next
            // resolves the result; otherwise the result follows next's outcome.
            AddResolved(() =>
            {
                IPromise nextPromise;
                try
                {
                    nextPromise = next();
                }
                catch (Exception ex)
                {
                    result.Reject(ex);
                    return;
                }
                if (nextPromise == null)
                    result.Resolve();
                else
                    nextPromise.Done(() => result.Resolve()).Fail(ex => result.Reject(ex));
            });
            // A rejection of this promise skips next and passes the same exception on.
            AddRejected(ex => result.Reject(ex));
            return result;
        }

        private void Clear()
        {
            onResolved = new List<Action>();
            onRejected = new List<Action<Exception>>();
        }

        /// <summary>
        /// Exceptions from a callback are logged, not rethrown. The remaining callbacks still run,
        /// and a throwing callback never surfaces from Resolve or Reject.
        /// </summary>
        private static void Invoke(Action callback)
        {
            try
            {
                callback();
            }
            catch (Exception ex)
            {
                LogHelper.Collector.LogException(ex);
            }
        }
    }
}
