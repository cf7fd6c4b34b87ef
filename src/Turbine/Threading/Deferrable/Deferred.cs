/*
 * Non-generic counterpart of Deferred<T>, with static helpers that build promises. Start runs an
 * action or function on a scheduler, and StartWaitFor runs a factory and follows the promise it
 * returns. WhenAny and WhenAll combine promises by counting their callbacks down with Interlocked.
 * Sequence runs promise factories one after another, and Parallel runs them with bounded
 * concurrency. Overloads without a scheduler run at once on the calling thread, OnThread starts a
 * new thread, and OnThreadPool uses the thread pool.
 */
namespace Turbine.Threading.Deferrable
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;

	using Collections;
	using Turbine.Collections;
	using Tasks;

	public class Deferred : IDeferred
	{
		private DeferredPromise promise;

		public Deferred()
		{
			promise = new DeferredPromise();
		}

		public IPromise Promise
			=> promise;

		public void Succeed()
			=> promise.Succeed();

		public void Fail(Exception exception)
			=> promise.Fail(exception);

		public void Notify(object progressArgs)
			=> promise.Notify(progressArgs);

		private class DeferredPromise : Promise
		{
			public new void Succeed()
				=> base.Succeed();

			public new void Fail(Exception exception)
				=> base.Fail(exception);

			public new void Notify(object progressArgs)
				=> base.Notify(progressArgs);
		}
		#region Methods (Run Action) 

		public static IPromise Start(Action action)
		{
			return new Deferred().Run(action);
		}

		public static IPromise StartOnThread(Action action)
		{
			return Start(ThreadTaskScheduler.Instance, action);
		}

		public static IPromise StartOnThreadPool(Action action)
		{
			return Start(ThreadPoolTaskScheduler.Instance, action);
		}

		public static IPromise Start(ITaskScheduler taskScheduler, Action action)
		{
			return new Deferred().Run(taskScheduler, action);
		}

		public static IPromise<T> Start<T>(Func<T> action)
		{
			return new Deferred<T>().Run(action);
		}

		public static IPromise<T> StartOnThread<T>(Func<T> action)
		{
			return Start(ThreadTaskScheduler.Instance, action);
		}

		public static IPromise<T> StartOnThreadPool<T>(Func<T> action)
		{
			return Start(ThreadPoolTaskScheduler.Instance, action);
		}

		public static IPromise<T> Start<T>(ITaskScheduler taskScheduler, Func<T> action)
		{
			return new Deferred<T>().Run(taskScheduler, action);
		}

		#endregion

		#region Methods (Run Dependency) 

		public static IPromise StartWaitFor(Func<IPromise> action)
		{
			return new Deferred().WaitFor(action);
		}

		public static IPromise StartWaitForOnThread(Func<IPromise> action)
		{
			return StartWaitFor(ThreadTaskScheduler.Instance, action);
		}

		public static IPromise StartWaitForOnThreadPool(Func<IPromise> action)
		{
			return StartWaitFor(ThreadPoolTaskScheduler.Instance, action);
		}

		public static IPromise StartWaitFor(ITaskScheduler taskScheduler, Func<IPromise> action)
		{
			return new Deferred().WaitFor(taskScheduler, action);
		}

		public static IPromise<T> StartWaitFor<T>(Func<IPromise<T>> action)
		{
			return new Deferred<T>().WaitFor(action);
		}

		public static IPromise<T> StartWaitForOnThread<T>(Func<IPromise<T>> action)
		{
			return StartWaitFor(ThreadTaskScheduler.Instance, action);
		}

		public static IPromise<T> StartWaitForOnThreadPool<T>(Func<IPromise<T>> action)
		{
			return StartWaitFor(ThreadPoolTaskScheduler.Instance, action);
		}

		public static IPromise<T> StartWaitFor<T>(ITaskScheduler taskScheduler, Func<IPromise<T>> action)
		{
			return new Deferred<T>().WaitFor(taskScheduler, action);
		}

		#endregion

		#region Methods (when*) 

		public static IPromise WhenAny(IEnumerable<IPromise> promises)
		{
			return WhenAny(promises.ToArray());
		}

		/// <summary>
		/// The result succeeds with the first input to succeed, and it fails only after every input
		/// has failed, with an AggregateException of their exceptions. With an empty array no
		/// callback is registered, so nothing completes the result.
		/// </summary>
		public static IPromise WhenAny(params IPromise[] promises)
		{
			var deferred = new Deferred();

			// Pre-filled with nulls so each callback writes its own slot by index and the list
			// never grows while several threads use it.
			var exceptions = new List<Exception>(Enumerable.Repeat<Exception>(null, promises.Length));
			int required = promises.Length;

			int current = 0;
			foreach (var pending in promises) {
				IPromise capturedPromise = pending;
				// The loop counter is declared outside the loop, so each iteration copies it into
				// a local; otherwise every callback would share the final value.
				int capturedCurrent = current++;

				capturedPromise.Succeed(() => {
					if (deferred.promise.IsPending)
						deferred.Succeed();
				});

				capturedPromise.Fail(exception => {
					// When failed, expect more later.
					// Tell promise it's handled.
					capturedPromise.SetExceptionHandled();

					exceptions[capturedCurrent] = exception;

					// Interlocked.Decrement ensures exactly one failing callback sees zero, for
					// example the third of three failures, and only that one fails the result.
					var req = Interlocked.Decrement(ref required);
					if (req == 0)
						deferred.Fail(new AggregateException(exceptions.WhereNotNull()));
				});
			}

			return deferred.Promise;
		}

		public static IPromise<T> WhenAny<T>(IEnumerable<IPromise<T>> promises)
		{
			return WhenAny(promises.ToArray());
		}

		public static IPromise<T> WhenAny<T>(params IPromise<T>[] promises)
		{
			var deferred = new Deferred<T>();

			var exceptions = new List<Exception>(Enumerable.Repeat<Exception>(null, promises.Length));
			int required = promises.Length;

			int current = 0;
			foreach (var pending in promises) {
				IPromise<T> capturedPromise = pending;
				int capturedCurrent = current++;

				capturedPromise.Succeed(result => {
					if (deferred.Promise.IsPending)
						deferred.Succeed(result);
				});

				capturedPromise.Fail(exception => {
					// When failed, expect more later.
					// Tell promise it's handled.
					capturedPromise.SetExceptionHandled();

					exceptions[capturedCurrent] = exception;

					var req = Interlocked.Decrement(ref required);
					if (req == 0)
						deferred.Fail(new AggregateException(exceptions.WhereNotNull()));
				});
			}

			return deferred.Promise;
		}

		public static IPromise WhenAll(IEnumerable<IPromise> promises)
		{
			return WhenAll(promises.ToArray());
		}

		/// <summary>
		/// Waits for every input to finish, whether it succeeds or fails, and the last one to
		/// finish calls triggerDeferred. For example, with three inputs where the second fails,
		/// required goes 3, 2, 1, 0, and the result fails with an AggregateException holding that
		/// single exception.
		/// </summary>
		public static IPromise WhenAll(params IPromise[] promises)
		{
			if (promises.Length == 0) {
				return Turbine.Threading.Deferrable.Promise.Success;
			}

			var deferred = new Deferred();

			var exceptions = new List<Exception>(Enumerable.Repeat<Exception>(null, promises.Length));

			int required = promises.Length;
			int current = 0;
			Action triggerDeferred = () => {
				if (exceptions.WhereNotNull().Any())
					deferred.Fail(new AggregateException(exceptions.WhereNotNull()));
				else
					deferred.Succeed();
			};

			foreach (var pending in promises) {
				IPromise capturedPromise = pending;
				int capturedCurrent = current++;

				capturedPromise.Succeed(() => {
					var req = Interlocked.Decrement(ref required);
					if (req == 0)
						triggerDeferred();
				});

				capturedPromise.Fail(exception => {
					// When failed, still execute all.
					// Tell promise it's handled.
					capturedPromise.SetExceptionHandled();

					exceptions[capturedCurrent] = exception;

					var req = Interlocked.Decrement(ref required);
					if (req == 0)
						triggerDeferred();
				});
			}

			return deferred.Promise;
		}

		public static IPromise<IList<T>> WhenAll<T>(IEnumerable<IPromise<T>> promises)
		{
			return WhenAll(promises.ToArray());
		}

		/// <summary>
		/// Results are stored by input index, so the list order matches the order of the promises
		/// rather than the order of completion; the list is passed on only when no input failed.
		/// </summary>
		public static IPromise<IList<T>> WhenAll<T>(params IPromise<T>[] promises)
		{
			var deferred = new Deferred<IList<T>>();

			var results = new List<T>(Enumerable.Repeat(default(T), promises.Length));
			var exceptions = new List<Exception>(Enumerable.Repeat<Exception>(null, promises.Length));

			int required = promises.Length;
			int current = 0;
			Action triggerDeferred = () => {
				if (exceptions.WhereNotNull().Any())
					deferred.Fail(new AggregateException(exceptions.WhereNotNull()));
				else
					deferred.Succeed(results);
			};

			// With nothing to wait for, the result succeeds at once with an empty list.
			if (promises.Length == 0)
				triggerDeferred();

			foreach (var pending in promises) {
				IPromise<T> capturedPromise = pending;
				int capturedCurrent = current++;

				capturedPromise.Succeed(result => {
					results[capturedCurrent] = result;

					var req = Interlocked.Decrement(ref required);
					if (req == 0)
						triggerDeferred();
				});

				capturedPromise.Fail(exception => {
					// When failed, still execute all.
					// Tell promise it's handled.
					capturedPromise.SetExceptionHandled();

					exceptions[capturedCurrent] = exception;

					var req = Interlocked.Decrement(ref required);
					if (req == 0)
						triggerDeferred();
				});
			}

			return deferred.Promise;
		}

		/// <summary>
		/// Start promises one by one one after another.
		/// The returned promise succeeds after completion of last promise if this function has reached the end, or fails with the promise/exception failing the operation.
		/// </summary>
		public static IPromise Sequence(IEnumerable<Func<IPromise>> promiseFactories)
		{
			// Null factories are skipped, and the filtered sequence is enumerated lazily, so each
			// factory is invoked only when its turn comes.
			return SequenceHandler(promiseFactories.Where(pf => pf != null).GetEnumerator());
		}

		private static IPromise SequenceHandler(IEnumerator<Func<IPromise>> promiseEnumerator)
		{
			// When the enumerator is exhausted the chain ends with the shared successful promise;
			// this is also the result for an empty sequence.
			if (!promiseEnumerator.MoveNext()) {
				return Turbine.Threading.Deferrable.Promise.Success;
			}

			// Current is the factory, and invoking it starts this step's promise; the next step is
			// requested only from the continuation passed to ThenWaitFor.
			var currentPromise = promiseEnumerator.Current();
			return currentPromise.ThenWaitFor(() => {
				// Recursively start next promise.
				return SequenceHandler(promiseEnumerator);
			});
		}

		public static IPromise Parallel(IEnumerable<Func<IPromise>> promiseFactories, int concurrency = -1)
		{
			return Parallel(ThreadPoolTaskScheduler.Instance, promiseFactories, concurrency);
		}

		/// <summary>
		/// Starts concurrency runners that share one enumerator, its lock and a ParallelState. Each
		/// runner takes a factory, runs it on the scheduler and, when its promise completes either
		/// way, takes the next one. A non-positive concurrency means Environment.ProcessorCount,
		/// for example 8 runners on 8 processors. This code only ever succeeds the returned
		/// promise, so failing inputs do not fail it.
		/// </summary>
		public static IPromise Parallel(ITaskScheduler scheduler, IEnumerable<Func<IPromise>> promiseFactories, int concurrency = -1)
		{
			var deferred = new Deferred();

			concurrency = (concurrency <= 0) ? Environment.ProcessorCount : concurrency;
			var promiseEnumerator = promiseFactories.GetEnumerator();
			var enumeratorLock = new object();

			var state = new ParallelState();

			for (int i = 0; i < concurrency; i++) {
				ParallelRunner(deferred, scheduler, promiseEnumerator, enumeratorLock, state);
			}

			return deferred.promise;
		}

		/// <summary>
		/// Shared by all runners of one Parallel call: PendingPromises counts promises that have
		/// started and not yet completed, and HasMore turns false once MoveNext returns false, so
		/// the enumerator is not advanced again.
		/// </summary>
		private class ParallelState
		{
			public int PendingPromises = 0;

			public void IncrementPendingState()
			{
				Interlocked.Increment(ref PendingPromises);
			}

			public void DecrementPendingState()
			{
				Interlocked.Decrement(ref PendingPromises);
			}

			public bool HasMore = true;
		}

		private static void ParallelRunner(Deferred deferred, ITaskScheduler scheduler, IEnumerator<Func<IPromise>> enumerator, object enumeratorLock, ParallelState state)
		{
			Func<IPromise> promiseFactory = null;

			// MoveNext, Current and the pending increment all happen under the lock, so two
			// runners never take the same factory. With an empty sequence, the first runner finds
			// no item and zero pending and succeeds the result; the other runners see it completed
			// and return.
			lock (enumeratorLock) {
				if (state.HasMore)
					if (state.HasMore = enumerator.MoveNext())
						promiseFactory = enumerator.Current;

				if (!state.HasMore) {
					if (state.PendingPromises == 0 && !deferred.promise.IsCompleted)
						deferred.Succeed();
					return;
				}

				// Track current task state.
				Interlocked.Increment(ref state.PendingPromises);
			}

			// Execute action on a seperate thread.
			// Pass this promise on submit, so the origin promise can know to defer after this has completed.
			scheduler.QueueTask(() => {
				try {
					// Always runs on success and on failure, so every started promise frees its
					// slot and starts the next runner; the last one to finish finds nothing left
					// and zero pending, and it succeeds the result.
					promiseFactory().Always(exc => {
						Interlocked.Decrement(ref state.PendingPromises);

						// After fail or finish, prepare new task.
						ParallelRunner(deferred, scheduler, enumerator, enumeratorLock, state);
					});
				}
				catch {
					// If the factory itself throws, the slot is freed and the next runner is
					// started before the exception is rethrown out of the scheduled task.
					Interlocked.Decrement(ref state.PendingPromises);

					// After fail or finish, prepare new task.
					ParallelRunner(deferred, scheduler, enumerator, enumeratorLock, state);

					throw;
				}
			});
		}
		#endregion
	}
}
