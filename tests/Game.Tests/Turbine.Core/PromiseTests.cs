/*
 * Checks the deferred and promise pair in its main paths. A deferred settles its promise once, by
 * success or failure, and handlers run whether they are attached before or after it settles. Then
 * maps a result and ThenWaitFor holds the chain until an inner promise settles. A failure passes
 * over the later steps to the end of the chain, and a callback that throws fails only the promise
 * that Then returned. WhenAll over no promises is already settled.
 */
using System;
using Turbine.Threading.Deferrable;
using Xunit;

namespace Game.Tests.Turbine.Core
{
    /// <summary>
    /// Turbine.Threading.Deferrable: deferreds and the promises they complete, which the game's services return
    /// for every asynchronous job.
    /// </summary>
    public class PromiseTests
    {
        [Fact]
        public void ResolvingADeferredSucceedsItsPromiseForEarlyAndLateHandlers()
        {
            var deferred = new Deferred<int>();
            int early = 0, late = 0;
            // This handler is attached while the promise is pending, so it can only run when the
            // deferred succeeds.
            deferred.Promise.Succeed(value => early = value);

            Assert.True(deferred.Promise.IsPending);
            deferred.Succeed(42);
            // Attached after success. The test expects it to run at once with the stored result,
            // because late is checked without any further call.
            deferred.Promise.Succeed(value => late = value);

            Assert.True(deferred.Promise.IsSucceeded);
            Assert.Equal(42, deferred.Promise.Result);
            Assert.Equal(42, early);
            Assert.Equal(42, late);
        }

        [Fact]
        public void RejectingADeferredFailsItsPromiseWithTheException()
        {
            var deferred = new Deferred<string>();
            var failure = new InvalidOperationException("no connection");
            Exception seen = null;
            bool succeeded = false;
            // Fail is chained on what Succeed returns, so the rejection must still reach this
            // handler through that object.
            deferred.Promise.Succeed(_ => succeeded = true).Fail(exc => seen = exc);

            deferred.Fail(failure);

            Assert.True(deferred.Promise.IsFailed);
            Assert.Same(failure, deferred.Promise.Exception);
            Assert.Same(failure, seen);
            // A rejected promise must not run its success handler.
            Assert.False(succeeded);
        }

        [Fact]
        public void APromiseResolvesOnlyOnce()
        {
            var deferred = new Deferred<int>();
            deferred.Succeed(1);

            // After the first Succeed, a second Succeed and a later Fail both throw
            // InvalidOperationException and leave the result at 1.
            Assert.Throws<InvalidOperationException>(() => deferred.Succeed(2));
            Assert.Throws<InvalidOperationException>(() => deferred.Fail(new Exception("late")));
            Assert.Equal(1, deferred.Promise.Result);
        }

        [Fact]
        public void WhenAllOfNoTypedPromisesSucceedsAtOnceWithAnEmptyList()
        {
            // With an empty array there is nothing to wait for, so the combined promise is already
            // succeeded with an empty list.
            var all = Deferred.WhenAll(new IPromise<string>[0]);

            Assert.True(all.IsSucceeded);
            Assert.Empty(all.Result);
        }

        [Fact]
        public void ChainingMapsResultsAndWaitsForInnerPromises()
        {
            var first = new Deferred<int>();
            var inner = new Deferred<string>();

            // Trace: 21 is doubled to 42, ThenWaitFor ignores 42 and returns inner.Promise, and
            // "done" then becomes "done!".
            var chained = first.Promise
                .Then(value => value * 2)
                .ThenWaitFor(doubled => inner.Promise)
                .Then(text => text + "!");

            first.Succeed(21);
            // The source has succeeded, but the chain still waits on the inner deferred.
            Assert.True(chained.IsPending);

            inner.Succeed("done");
            Assert.True(chained.IsSucceeded);
            Assert.Equal("done!", chained.Result);
        }

        [Fact]
        public void AFailureSkipsTheRestOfTheChainAndReachesItsEnd()
        {
            var first = new Deferred<int>();
            var failure = new TimeoutException("too slow");
            bool laterStepRan = false;

            // Neither step should run on failure. The exception passes through both and settles
            // the last promise.
            var chained = first.Promise
                .Then(value => value + 1)
                .Then(value => { laterStepRan = true; return value; });

            first.Fail(failure);

            Assert.True(chained.IsFailed);
            Assert.Same(failure, chained.Exception);
            Assert.False(laterStepRan);
            // Passing the failure on counts as handling it at the source.
            Assert.True(first.Promise.HasExceptionBeenHandled);
        }

        [Fact]
        public void AThrowingCallbackFailsTheChainedPromiseNotTheSource()
        {
            var deferred = new Deferred<int>();
            var thrown = new FormatException("bad value");

            // The type arguments are written out because a lambda whose body only throws gives C#
            // no return type to infer.
            var chained = deferred.Promise.Then<int, int>(value => throw thrown);
            deferred.Succeed(5);

            // The exception lands in the chained promise only, and the source keeps its success.
            Assert.True(deferred.Promise.IsSucceeded);
            Assert.True(chained.IsFailed);
            Assert.Same(thrown, chained.Exception);
        }
    }
}
