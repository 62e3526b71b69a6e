/*
 * Checks the promise library through Deferred values that each test resolves or rejects by hand:
 * Then chaining onto a promise its callback returns, Done added to an already settled promise, a
 * rejection skipping Then's callback to reach Fail and Always, and All over typed and untyped
 * promises. Each assertion comes right after Resolve or Reject, so callbacks are expected to run
 * within that call.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Promises;
using Xunit;

namespace IxvoNo.Tests
{
    public class PromiseTests
    {
        [Fact]
        public void ChainResolvesInOrderAndCallbacksAddedLaterStillRun()
        {
            var steps = new List<string>();
            var first = new Deferred<int>();
            var second = new Deferred();
            // Then waits on the deferred its callback returns, so "second" is added only once both
            // deferreds are resolved.
            IPromise chain = first.Done(v => steps.Add("first " + v)).Then(() => second).Done(() => steps.Add("second"));

            first.Resolve(7);
            Assert.Equal(new[] { "first 7" }, steps);
            second.Resolve();
            Assert.Equal(new[] { "first 7", "second" }, steps);

            bool late = false;
            // chain has already settled, so a Done added now is expected to run at once.
            chain.Done(() => late = true);
            Assert.True(late);
        }

        [Fact]
        public void FailureSkipsDoneAndReachesFailAndAlwaysThroughThen()
        {
            var start = new Deferred();
            var error = new InvalidOperationException("boom");
            Exception caught = null;
            bool nextStarted = false, always = false;

            // start's rejection skips Then's callback and passes the same exception object on to
            // Fail; Always runs as well.
            start.Then(() => { nextStarted = true; return Deferred.Resolved(); })
                .Fail(ex => caught = ex)
                .Always(() => always = true);
            start.Reject(error);

            Assert.False(nextStarted);
            Assert.Same(error, caught);
            Assert.True(always);
        }

        [Fact]
        public void AllWaitsForEveryPromiseAndRejectsOnTheFirstFailure()
        {
            var a = new Deferred<string>();
            var b = new Deferred();
            bool done = false;
            Deferred.All(a, b).Done(() => done = true);
            a.Resolve("x");
            Assert.False(done);
            b.Resolve();
            Assert.True(done);

            var c = new Deferred();
            Exception failure = null;
            // the other deferred never settles: c's rejection alone must make All fail.
            Deferred.All(new List<IPromise> { c, new Deferred() }).Fail(ex => failure = ex);
            c.Reject(new TimeoutException());
            Assert.IsType<TimeoutException>(failure);
        }
    }
}
