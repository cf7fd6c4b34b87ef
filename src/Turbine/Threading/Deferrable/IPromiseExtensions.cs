/*
 * Builds chains of promise stages on top of IPromise and IPromise<T> by subscribing to each
 * source's Succeeded, Failed and Updated events. The chaining overloads forward the outcome into a
 * fresh Deferred and return its Promise, so a later call attaches to the new stage rather than to
 * the source. Overloads that take an ITaskScheduler do the same work through QueueTask instead of
 * running it inside the event handler. Catch and CatchAndWaitFor call SetExceptionHandled on the
 * source before they recover. GetResult, Wait and the PromiseAwaiter structs turn a promise back
 * into a blocking result or an awaitable by hooking Always.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Turbine;
using Turbine.Threading.Tasks;

namespace Turbine.Threading.Deferrable
{
	/// <summary>
	/// Succeed, Fail, Progress and the two-handler Then attach to the source and return it
	/// unchanged, and they do not catch handler exceptions. The single-callback Then, the
	/// callback-taking ThenWaitFor, Catch and Always overloads return a new promise and turn a
	/// thrown exception into that promise's failure.
	/// </summary>
	public static class IPromiseExtensions
	{
		/// <summary>
		/// Runs handler inline in the Succeeded event and ignores the event args. Further calls on
		/// the returned value add more handlers to this same promise.
		/// </summary>
		public static IPromise Succeed(this IPromise promise, Action handler)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(handler, "handler");
			
			promise.Succeeded += (s, e) => { handler(); };
			return promise;
		}

		/// <summary>
		/// The handler delegate itself is queued each time Succeeded fires, so it runs wherever the
		/// scheduler runs its tasks, not on the thread raising the event.
		/// </summary>
		public static IPromise Succeed(this IPromise promise, ITaskScheduler taskScheduler, Action handler)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(taskScheduler, "taskScheduler");
			Guard.Argument.IsNotNull(handler, "handler");
			
			promise.Succeeded += (s, e) => { taskScheduler.QueueTask(handler); };
			return promise;
		}

		/// <summary>
		/// Reads e.Result at the moment Succeeded fires and passes it to handler.
		/// </summary>
		public static IPromise<T> Succeed<T>(this IPromise<T> promise, Action<T> handler)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(handler, "handler");
			
			promise.Succeeded += (s, e) => { handler(e.Result); };
			return promise;
		}

		public static IPromise<T> Succeed<T>(this IPromise<T> promise, ITaskScheduler taskScheduler, Action<T> handler)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(taskScheduler, "taskScheduler");
			Guard.Argument.IsNotNull(handler, "handler");
			
			// The queued lambda captures e, so e.Result is read when the scheduler runs the task,
			// not when the event fires.
			promise.Succeeded += (s, e) => { taskScheduler.QueueTask(() => handler(e.Result)); };
			return promise;
		}

		/// <summary>
		/// Only the exception from the Failed args reaches handler. Unlike the chaining overloads
		/// further down, Handle is not called on those args.
		/// </summary>
		public static IPromise Fail(this IPromise promise, Action<Exception> handler)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(handler, "handler");
			
			promise.Failed += (s, e) => { handler(e.Exception); };
			return promise;
		}

		public static IPromise Fail(this IPromise promise, ITaskScheduler taskScheduler, Action<Exception> handler)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(taskScheduler, "taskScheduler");
			Guard.Argument.IsNotNull(handler, "handler");
			
			promise.Failed += (s, e) => { taskScheduler.QueueTask(() => handler(e.Exception)); };
			return promise;
		}

		public static IPromise<T> Fail<T>(this IPromise<T> promise, Action<Exception> handler)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(handler, "handler");
			
			promise.Failed += (s, e) => { handler(e.Exception); };
			return promise;
		}

		public static IPromise<T> Fail<T>(this IPromise<T> promise, ITaskScheduler taskScheduler, Action<Exception> handler)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(taskScheduler, "taskScheduler");
			Guard.Argument.IsNotNull(handler, "handler");
			
			promise.Failed += (s, e) => { taskScheduler.QueueTask(() => handler(e.Exception)); };
			return promise;
		}

		/// <summary>
		/// Attaches both handlers to the source and returns it, so no new stage is created and an
		/// exception from either handler is not turned into a failure. The Catch overloads build on
		/// this overload and its siblings.
		/// </summary>
		public static IPromise Then(this IPromise promise, Action succeededHandler, Action<Exception> failedHandler)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(succeededHandler, "succeededHandler");
			Guard.Argument.IsNotNull(failedHandler, "failedHandler");
			
			promise.Succeeded += (s, e) => { succeededHandler(); };
			promise.Failed += (s, e) => { failedHandler(e.Exception); };
			return promise;
		}

		public static IPromise Then(this IPromise promise, ITaskScheduler taskScheduler, Action succeededHandler, Action<Exception> failedHandler)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(taskScheduler, "taskScheduler");
			Guard.Argument.IsNotNull(succeededHandler, "succeededHandler");
			Guard.Argument.IsNotNull(failedHandler, "failedHandler");
			
			// succeededHandler is wrapped in a lambda here, while the generic overload queues the
			// delegate directly. Both queue one task per event.
			promise.Succeeded += (s, e) => { taskScheduler.QueueTask(() => succeededHandler()); };
			promise.Failed += (s, e) => { taskScheduler.QueueTask(() => failedHandler(e.Exception)); };
			return promise;
		}

		/// <summary>
		/// The typed promise's result is ignored, because succeededHandler takes no argument.
		/// </summary>
		public static IPromise<T> Then<T>(this IPromise<T> promise, Action succeededHandler, Action<Exception> failedHandler)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(succeededHandler, "succeededHandler");
			Guard.Argument.IsNotNull(failedHandler, "failedHandler");
			
			promise.Succeeded += (s, e) => { succeededHandler(); };
			promise.Failed += (s, e) => { failedHandler(e.Exception); };
			return promise;
		}

		public static IPromise<T> Then<T>(this IPromise<T> promise, ITaskScheduler taskScheduler, Action succeededHandler, Action<Exception> failedHandler)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(taskScheduler, "taskScheduler");
			Guard.Argument.IsNotNull(succeededHandler, "succeededHandler");
			Guard.Argument.IsNotNull(failedHandler, "failedHandler");
			
			promise.Succeeded += (s, e) => { taskScheduler.QueueTask(succeededHandler); };
			promise.Failed += (s, e) => { taskScheduler.QueueTask(() => failedHandler(e.Exception)); };
			return promise;
		}

		/// <summary>
		/// Passes e.Result to succeededHandler and e.Exception to failedHandler, each inline in its
		/// event.
		/// </summary>
		public static IPromise<T> Then<T>(this IPromise<T> promise, Action<T> succeededHandler, Action<Exception> failedHandler)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(succeededHandler, "succeededHandler");
			Guard.Argument.IsNotNull(failedHandler, "failedHandler");
			
			promise.Succeeded += (s, e) => { succeededHandler(e.Result); };
			promise.Failed += (s, e) => { failedHandler(e.Exception); };
			return promise;
		}

		public static IPromise<T> Then<T>(this IPromise<T> promise, ITaskScheduler taskScheduler, Action<T> succeededHandler, Action<Exception> failedHandler)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(taskScheduler, "taskScheduler");
			Guard.Argument.IsNotNull(succeededHandler, "succeededHandler");
			Guard.Argument.IsNotNull(failedHandler, "failedHandler");
			
			promise.Succeeded += (s, e) => { taskScheduler.QueueTask(() => succeededHandler(e.Result)); };
			promise.Failed += (s, e) => { taskScheduler.QueueTask(() => failedHandler(e.Exception)); };
			return promise;
		}

		/// <summary>
		/// Forwards every Updated event as an object, including updates whose Progress is null.
		/// </summary>
		public static IPromise Progress(this IPromise promise, Action<object> progressHandler)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(progressHandler, "progressHandler");
			
			promise.Updated += (s, e) => { progressHandler(e.Progress); };
			return promise;
		}

		/// <summary>
		/// Filters updates by runtime type. With TProgress set to int, updates of 5 and "half" both
		/// arrive, but only 5 reaches progressHandler. A null Progress, or null args through e?.,
		/// fails the is test and is skipped.
		/// </summary>
		public static IPromise Progress<TProgress>(this IPromise promise, Action<TProgress> progressHandler)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(progressHandler, "progressHandler");
			
			promise.Updated += (s, e) =>
			{
				if (e?.Progress is TProgress)
				{
					progressHandler((TProgress)e.Progress);
				}
			};
			return promise;
		}

		public static IPromise<TResult> Progress<TResult>(this IPromise<TResult> promise, Action<object> progressHandler)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(progressHandler, "progressHandler");
			
			promise.Updated += (s, e) => { progressHandler(e.Progress); };
			return promise;
		}

		/// <summary>
		/// Uses the same type filter as the typeless overload. TResult only fixes the promise type
		/// that is returned.
		/// </summary>
		public static IPromise<TResult> Progress<TResult, TProgress>(this IPromise<TResult> promise, Action<TProgress> progressHandler)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(progressHandler, "progressHandler");
			
			promise.Updated += (s, e) =>
			{
				if (e?.Progress is TProgress)
				{
					progressHandler((TProgress)e.Progress);
				}
			};
			return promise;
		}

		/// <summary>
		/// Returns a new promise that mirrors the source, except that on success it first reports
		/// finalProgress, for instance 1.0, and then succeeds. Listeners on the new promise
		/// therefore get that value even if the source never reported it. A failure is forwarded
		/// without calling Handle on the source args.
		/// </summary>
		public static IPromise WithFinalProgress(this IPromise promise, object finalProgress)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			
			var deferred = new Deferred();
			
			promise.Succeeded += (s, e) =>
			{
				// Notify comes before Succeed so that the final update reaches the new promise
				// ahead of its completion.
				deferred.Notify(finalProgress);
				deferred.Succeed();
			};
			
			promise.Failed += (s, e) => { deferred.Fail(e.Exception); };
			promise.Updated += (s, e) => { deferred.Notify(e.Progress); };
			
			return deferred.Promise;
		}

		/// <summary>
		/// Behaves like the typeless overload and passes e.Result on after the final update.
		/// </summary>
		public static IPromise<TResult> WithFinalProgress<TResult>(this IPromise<TResult> promise, object finalProgress)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			
			var deferred = new Deferred<TResult>();
			
			promise.Succeeded += (s, e) =>
			{
				deferred.Notify(finalProgress);
				deferred.Succeed(e.Result);
			};
			
			promise.Failed += (s, e) => { deferred.Fail(e.Exception); };
			promise.Updated += (s, e) => { deferred.Notify(e.Progress); };
			
			return deferred.Promise;
		}

		/// <summary>
		/// Chains an empty action, which gives a new typeless promise that succeeds when the source
		/// does and forwards its failure and progress. The result value is dropped.
		/// </summary>
		public static IPromise ToTypeless<T>(this IPromise<T> promise)
		{
			return promise.Then(() => { });
		}

		/// <summary>
		/// Starts a new stage: action runs when the source succeeds, and the returned promise
		/// succeeds once action returns or fails with whatever action throws. Progress updates pass
		/// through unchanged.
		/// </summary>
		public static IPromise Then(this IPromise promise, Action action)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(action, "action");
			
			var deferred = new Deferred();
			
			promise.Succeeded += (s, e) =>
			{
				try
				{
					// Succeed is reached only after action returns, so an exception from action
					// skips it and lands in the catch.
					action();
					deferred.Succeed();
				}
				catch (Exception exc)
				{
					deferred.Fail(exc);
				}
			};
			
			promise.Failed += (s, e) =>
			{
				// Handle is called on the source's args before the failure moves to the new stage.
				// The callback-taking Then and ThenWaitFor overloads and the IDeferred-linking
				// Then overloads below all follow this pattern.
				e.Handle();
				deferred.Fail(e.Exception);
			};
			promise.Updated += (s, e) => { deferred.Notify(e.Progress); };
			
			return deferred.Promise;
		}

		/// <summary>
		/// Success, failure and progress are each queued on taskScheduler, so action, Handle and
		/// every Notify run later as scheduled tasks instead of inside the source's events. The
		/// order in which they reach the new stage depends on how the scheduler orders queued
		/// tasks.
		/// </summary>
		public static IPromise Then(this IPromise promise, ITaskScheduler taskScheduler, Action action)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(taskScheduler, "taskScheduler");
			Guard.Argument.IsNotNull(action, "action");
			
			var deferred = new Deferred();
			
			promise.Succeeded += (s, e) =>
			{
				taskScheduler.QueueTask(() =>
				{
					try
					{
						action();
						deferred.Succeed();
					}
					catch (Exception exc)
					{
						deferred.Fail(exc);
					}
				});
			};
			
			promise.Failed += (s, e) => taskScheduler.QueueTask(() =>
			{
				// Handle runs inside the queued task, after the Failed event handler has already
				// returned.
				e.Handle();
				deferred.Fail(e.Exception);
			});
			
			promise.Updated += (s, e) => taskScheduler.QueueTask(() => deferred.Notify(e.Progress));
			
			return deferred.Promise;
		}

		/// <summary>
		/// Turns a typeless promise into a typed one whose result is the value action returns.
		/// action runs only on success, and a throw from it fails the new stage.
		/// </summary>
		public static IPromise<T> Then<T>(this IPromise promise, Func<T> action)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(action, "action");
			
			var deferred = new Deferred<T>();
			
			promise.Succeeded += (s, e) =>
			{
				try
				{
					// action() is evaluated before Succeed is called, so a throw leaves the stage
					// unsucceeded and goes to the catch.
					deferred.Succeed(action());
				}
				catch (Exception exc)
				{
					deferred.Fail(exc);
				}
			};
			
			promise.Failed += (s, e) =>
			{
				e.Handle();
				deferred.Fail(e.Exception);
			};
			promise.Updated += (s, e) => { deferred.Notify(e.Progress); };
			
			return deferred.Promise;
		}

		/// <summary>
		/// This is the scheduled form of the Func&lt;T&gt; overload, and action runs inside the
		/// queued task.
		/// </summary>
		public static IPromise<T> Then<T>(this IPromise promise, ITaskScheduler taskScheduler, Func<T> action)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(taskScheduler, "taskScheduler");
			Guard.Argument.IsNotNull(action, "action");
			
			var deferred = new Deferred<T>();
			
			promise.Succeeded += (s, e) =>
			{
				taskScheduler.QueueTask(() =>
				{
					try
					{
						deferred.Succeed(action());
					}
					catch (Exception exc)
					{
						deferred.Fail(exc);
					}
				});
			};
			
			promise.Failed += (s, e) => taskScheduler.QueueTask(() =>
			{
				e.Handle();
				deferred.Fail(e.Exception);
			});
			
			promise.Updated += (s, e) => taskScheduler.QueueTask(() => deferred.Notify(e.Progress));
			
			return deferred.Promise;
		}

		/// <summary>
		/// Discards the source's result: the new typeless stage succeeds once action has run.
		/// </summary>
		public static IPromise Then<T>(this IPromise<T> promise, Action action)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(action, "action");
			
			var deferred = new Deferred();
			
			promise.Succeeded += (s, e) =>
			{
				try
				{
					action();
					deferred.Succeed();
				}
				catch (Exception exc)
				{
					deferred.Fail(exc);
				}
			};
			
			promise.Failed += (s, e) =>
			{
				e.Handle();
				deferred.Fail(e.Exception);
			};
			promise.Updated += (s, e) => { deferred.Notify(e.Progress); };
			
			return deferred.Promise;
		}

		/// <summary>
		/// This is the scheduled form, and it queues success, failure and progress alike.
		/// </summary>
		public static IPromise Then<T>(this IPromise<T> promise, ITaskScheduler taskScheduler, Action action)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(taskScheduler, "taskScheduler");
			Guard.Argument.IsNotNull(action, "action");
			
			var deferred = new Deferred();
			
			promise.Succeeded += (s, e) => taskScheduler.QueueTask(() =>
			{
				try
				{
					action();
					deferred.Succeed();
				}
				catch (Exception exc)
				{
					deferred.Fail(exc);
				}
			});
			
			promise.Failed += (s, e) => taskScheduler.QueueTask(() =>
			{
				e.Handle();
				deferred.Fail(e.Exception);
			});
			
			promise.Updated += (s, e) => taskScheduler.QueueTask(() => deferred.Notify(e.Progress));
			
			return deferred.Promise;
		}

		/// <summary>
		/// action receives the source result, while the new stage carries no value.
		/// </summary>
		public static IPromise Then<T>(this IPromise<T> promise, Action<T> action)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(action, "action");
			
			var deferred = new Deferred();
			
			promise.Succeeded += (s, e) =>
			{
				try
				{
					action(e.Result);
					deferred.Succeed();
				}
				catch (Exception exc)
				{
					deferred.Fail(exc);
				}
			};
			
			promise.Failed += (s, e) =>
			{
				e.Handle();
				deferred.Fail(e.Exception);
			};
			promise.Updated += (s, e) => { deferred.Notify(e.Progress); };
			
			return deferred.Promise;
		}

		/// <summary>
		/// e.Result is read inside the queued task, when the scheduler runs it.
		/// </summary>
		public static IPromise Then<T>(this IPromise<T> promise, ITaskScheduler taskScheduler, Action<T> action)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(taskScheduler, "taskScheduler");
			Guard.Argument.IsNotNull(action, "action");
			
			var deferred = new Deferred();
			
			promise.Succeeded += (s, e) => taskScheduler.QueueTask(() =>
			{
				try
				{
					action(e.Result);
					deferred.Succeed();
				}
				catch (Exception exc)
				{
					deferred.Fail(exc);
				}
			});
			
			promise.Failed += (s, e) => taskScheduler.QueueTask(() =>
			{
				e.Handle();
				deferred.Fail(e.Exception);
			});
			
			promise.Updated += (s, e) => taskScheduler.QueueTask(() => deferred.Notify(e.Progress));
			
			return deferred.Promise;
		}

		/// <summary>
		/// Maps the result. For a source that succeeds with 4 and an action x =&gt; x * 2.5, the
		/// new stage succeeds with 10.0. If action throws, the stage fails with that exception.
		/// </summary>
		public static IPromise<TOut> Then<TIn, TOut>(this IPromise<TIn> promise, Func<TIn, TOut> action)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(action, "action");
			
			var deferred = new Deferred<TOut>();
			
			promise.Succeeded += (s, e) =>
			{
				try
				{
					deferred.Succeed(action(e.Result));
				}
				catch (Exception exc)
				{
					deferred.Fail(exc);
				}
			};
			
			promise.Failed += (s, e) =>
			{
				e.Handle();
				deferred.Fail(e.Exception);
			};
			promise.Updated += (s, e) => { deferred.Notify(e.Progress); };
			
			return deferred.Promise;
		}

		/// <summary>
		/// This is the scheduled mapping, and both action and the read of e.Result happen inside
		/// the queued task.
		/// </summary>
		public static IPromise<TOut> Then<TIn, TOut>(this IPromise<TIn> promise, ITaskScheduler taskScheduler, Func<TIn, TOut> action)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(taskScheduler, "taskScheduler");
			Guard.Argument.IsNotNull(action, "action");
			
			var deferred = new Deferred<TOut>();
			
			promise.Succeeded += (s, e) => taskScheduler.QueueTask(() =>
			{
				try
				{
					deferred.Succeed(action(e.Result));
				}
				catch (Exception exc)
				{
					deferred.Fail(exc);
				}
			});
			
			promise.Failed += (s, e) => taskScheduler.QueueTask(() =>
			{
				e.Handle();
				deferred.Fail(e.Exception);
			});
			
			promise.Updated += (s, e) => taskScheduler.QueueTask(() => deferred.Notify(e.Progress));
			
			return deferred.Promise;
		}

		/// <summary>
		/// Flattens a promise-returning step. After the source succeeds, action starts a further
		/// operation, and the returned promise settles only when that operation's promise does. A
		/// throw from action fails the stage.
		/// </summary>
		public static IPromise ThenWaitFor(this IPromise promise, Func<IPromise> action)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(action, "action");
			
			var deferred = new Deferred();
			
			promise.Succeeded += (s, e) =>
			{
				try
				{
					var actionPromise = action();
					
					if (actionPromise != null)
					{
						// Then(IDeferred) forwards the inner promise's success, failure and
						// progress into deferred, calling Handle on an inner failure.
						actionPromise.Then(deferred);
						return;
					}
				}
				catch (Exception exc)
				{
					deferred.Fail(exc);
				}
			};
			
			promise.Failed += (s, e) =>
			{
				e.Handle();
				deferred.Fail(e.Exception);
			};
			promise.Updated += (s, e) => { deferred.Notify(e.Progress); };
			
			return deferred.Promise;
		}

		/// <summary>
		/// This is the scheduled form, and action, the linking step and the forwarding of failure
		/// and progress all run as queued tasks.
		/// </summary>
		public static IPromise ThenWaitFor(this IPromise promise, ITaskScheduler taskScheduler, Func<IPromise> action)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(taskScheduler, "taskScheduler");
			Guard.Argument.IsNotNull(action, "action");
			
			var deferred = new Deferred();
			
			promise.Succeeded += (s, e) => taskScheduler.QueueTask(() =>
			{
				try
				{
					var actionPromise = action();
					
					if (actionPromise != null)
					{
						actionPromise.Then(deferred);
						return;
					}
				}
				catch (Exception exc)
				{
					deferred.Fail(exc);
				}
			});
			
			promise.Failed += (s, e) => taskScheduler.QueueTask(() =>
			{
				e.Handle();
				deferred.Fail(e.Exception);
			});
			
			promise.Updated += (s, e) => taskScheduler.QueueTask(() => deferred.Notify(e.Progress));
			
			return deferred.Promise;
		}

		/// <summary>
		/// Typed form: the inner promise's T result becomes the result of the returned promise.
		/// </summary>
		public static IPromise<T> ThenWaitFor<T>(this IPromise promise, Func<IPromise<T>> action)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(action, "action");
			
			var deferred = new Deferred<T>();
			
			promise.Succeeded += (s, e) =>
			{
				try
				{
					var actionPromise = action();
					
					if (actionPromise != null)
					{
						// The null is cast to Func<T, T> so that the call binds to the converter
						// overload of Then rather than the overloads taking a plain value. With a
						// null converter, an inner result of type T is cast straight through.
						actionPromise.Then(deferred, (Func<T, T>)null);
						return;
					}
				}
				catch (Exception exc)
				{
					deferred.Fail(exc);
				}
			};
			
			promise.Failed += (s, e) =>
			{
				e.Handle();
				deferred.Fail(e.Exception);
			};
			promise.Updated += (s, e) => { deferred.Notify(e.Progress); };
			
			return deferred.Promise;
		}

		/// <summary>
		/// This is the scheduled form of the typed flattening, with action invoked inside the
		/// queued task.
		/// </summary>
		public static IPromise<T> ThenWaitFor<T>(this IPromise promise, ITaskScheduler taskScheduler, Func<IPromise<T>> action)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(taskScheduler, "taskScheduler");
			Guard.Argument.IsNotNull(action, "action");
			
			var deferred = new Deferred<T>();
			
			promise.Succeeded += (s, e) => taskScheduler.QueueTask(() =>
			{
				try
				{
					var actionPromise = action();
					
					if (actionPromise != null)
					{
						actionPromise.Then(deferred, (Func<T, T>)null);
						return;
					}
				}
				catch (Exception exc)
				{
					deferred.Fail(exc);
				}
			});
			
			promise.Failed += (s, e) => taskScheduler.QueueTask(() =>
			{
				e.Handle();
				deferred.Fail(e.Exception);
			});
			
			promise.Updated += (s, e) => taskScheduler.QueueTask(() => deferred.Notify(e.Progress));
			
			return deferred.Promise;
		}

		/// <summary>
		/// The source result feeds action, and the inner typeless promise decides the outcome.
		/// </summary>
		public static IPromise ThenWaitFor<T>(this IPromise<T> promise, Func<T, IPromise> action)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(action, "action");
			
			var deferred = new Deferred();
			
			promise.Succeeded += (s, e) =>
			{
				try
				{
					var actionPromise = action(e.Result);
					
					if (actionPromise != null)
					{
						actionPromise.Then(deferred);
						return;
					}
				}
				catch (Exception exc)
				{
					deferred.Fail(exc);
				}
			};
			
			promise.Failed += (s, e) =>
			{
				e.Handle();
				deferred.Fail(e.Exception);
			};
			promise.Updated += (s, e) => { deferred.Notify(e.Progress); };
			
			return deferred.Promise;
		}

		/// <summary>
		/// Scheduled: action(e.Result) runs in a queued task, so the result is read there.
		/// </summary>
		public static IPromise ThenWaitFor<T>(this IPromise<T> promise, ITaskScheduler taskScheduler, Func<T, IPromise> action)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(taskScheduler, "taskScheduler");
			Guard.Argument.IsNotNull(action, "action");
			
			var deferred = new Deferred();
			
			promise.Succeeded += (s, e) => taskScheduler.QueueTask(() =>
			{
				try
				{
					var actionPromise = action(e.Result);
					
					if (actionPromise != null)
					{
						actionPromise.Then(deferred);
						return;
					}
				}
				catch (Exception exc)
				{
					deferred.Fail(exc);
				}
			});
			
			promise.Failed += (s, e) => taskScheduler.QueueTask(() =>
			{
				e.Handle();
				deferred.Fail(e.Exception);
			});
			
			promise.Updated += (s, e) => taskScheduler.QueueTask(() => deferred.Notify(e.Progress));
			
			return deferred.Promise;
		}

		/// <summary>
		/// Chains a typed step onto a typed source. A source result of TIn starts the inner
		/// operation, and its TOut result settles the returned promise.
		/// </summary>
		public static IPromise<TOut> ThenWaitFor<TIn, TOut>(this IPromise<TIn> promise, Func<TIn, IPromise<TOut>> action)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(action, "action");
			
			var deferred = new Deferred<TOut>();
			
			promise.Succeeded += (s, e) =>
			{
				try
				{
					var actionPromise = action(e.Result);
					
					if (actionPromise != null)
					{
						actionPromise.Then(deferred, (Func<TOut, TOut>)null);
						return;
					}
				}
				catch (Exception exc)
				{
					deferred.Fail(exc);
				}
			};
			
			promise.Failed += (s, e) =>
			{
				e.Handle();
				deferred.Fail(e.Exception);
			};
			promise.Updated += (s, e) => { deferred.Notify(e.Progress); };
			
			return deferred.Promise;
		}

		/// <summary>
		/// This is the scheduled form of the typed-to-typed flattening.
		/// </summary>
		public static IPromise<TOut> ThenWaitFor<TIn, TOut>(this IPromise<TIn> promise, ITaskScheduler taskScheduler, Func<TIn, IPromise<TOut>> action)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(taskScheduler, "taskScheduler");
			Guard.Argument.IsNotNull(action, "action");
			
			var deferred = new Deferred<TOut>();
			
			promise.Succeeded += (s, e) => taskScheduler.QueueTask(() =>
			{
				try
				{
					var actionPromise = action(e.Result);
					
					if (actionPromise != null)
					{
						actionPromise.Then(deferred, (Func<TOut, TOut>)null);
						return;
					}
				}
				catch (Exception exc)
				{
					deferred.Fail(exc);
				}
			});
			
			promise.Failed += (s, e) => taskScheduler.QueueTask(() =>
			{
				e.Handle();
				deferred.Fail(e.Exception);
			});
			
			promise.Updated += (s, e) => taskScheduler.QueueTask(() => deferred.Notify(e.Progress));
			
			return deferred.Promise;
		}

		/// <summary>
		/// Links the source to an existing deferred and returns that deferred's promise, so
		/// success, failure (after Handle on the source args) and progress all pass across. The
		/// ThenWaitFor and CatchAndWaitFor overloads use it to hand an inner promise's outcome to
		/// their own stage.
		/// </summary>
		public static IPromise Then(this IPromise promise, IDeferred deferred)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(deferred, "deferred");

			promise.Succeeded += (s, e) => deferred.Succeed();
			promise.Failed += (s, e) =>
			{
				e.Handle();
				deferred.Fail(e.Exception);
			};
			promise.Updated += (s, e) => { deferred.Notify(e.Progress); };

			return deferred.Promise;
		}

		/// <summary>
		/// The source's result is dropped, and deferred succeeds with no value.
		/// </summary>
		public static IPromise Then<T>(this IPromise<T> promise, IDeferred deferred)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(deferred, "deferred");

			promise.Succeeded += (s, e) => deferred.Succeed();
			promise.Failed += (s, e) =>
			{
				e.Handle();
				deferred.Fail(e.Exception);
			};
			promise.Updated += (s, e) => { deferred.Notify(e.Progress); };

			return deferred.Promise;
		}

		/// <summary>
		/// deferred succeeds with the fixed value, which defaults to default(T): for example 0 for
		/// int or null for a reference type.
		/// </summary>
		public static IPromise<T> Then<T>(this IPromise promise, IDeferred<T> deferred, T value = default(T))
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(deferred, "deferred");

			promise.Succeeded += (s, e) => deferred.Succeed(value);
			promise.Failed += (s, e) =>
			{
				e.Handle();
				deferred.Fail(e.Exception);
			};
			promise.Updated += (s, e) => { deferred.Notify(e.Progress); };

			return deferred.Promise;
		}

		/// <summary>
		/// Ignores the source result and succeeds deferred with value. Passing a converter instead
		/// selects the overload below.
		/// </summary>
		public static IPromise<TOut> Then<TIn, TOut>(this IPromise<TIn> promise, IDeferred<TOut> deferred, TOut value)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(deferred, "deferred");

			promise.Succeeded += (s, e) => deferred.Succeed(value);
			promise.Failed += (s, e) =>
			{
				e.Handle();
				deferred.Fail(e.Exception);
			};
			promise.Updated += (s, e) => { deferred.Notify(e.Progress); };

			return deferred.Promise;
		}

		/// <summary>
		/// Taking the value as object lets a TIn value be cast to TOut, which C# does not allow
		/// directly between unrelated type parameters.
		/// </summary>
		private static T Cast<T>(object value)
		{
			return (T)value;
		}

		/// <summary>
		/// Copies the source's outcome into deferred and converts its result to TOut, either
		/// through valueConverter or, when that is null, through the cast path.
		/// </summary>
		public static IPromise<TOut> Then<TIn, TOut>(this IPromise<TIn> promise, IDeferred<TOut> deferred, Func<TIn, TOut> valueConverter = null)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(deferred, "deferred");

			// With no converter, a result that already is TOut is cast directly; otherwise
			// Convert.ChangeType is tried, which throws for types that do not implement
			// IConvertible. A throw inside the Succeeded handler, from the conversion or the
			// converter, fails deferred.
			promise.Succeeded += (s, e) =>
			{
				try
				{
					// With TIn object and TOut int, a boxed 7 passes the is test and is cast. With
					// TIn int and TOut long, 7 fails the is test and Convert.ChangeType gives 7L.
					// With a converter x => x.Length and a string result "abc", the stage succeeds
					// with 3.
					deferred.Succeed(valueConverter == null ? e.Result is TOut ? Cast<TOut>(e.Result) : (TOut)Convert.ChangeType(e.Result, typeof(TOut)) : valueConverter(e.Result));
				}
				catch (Exception exc)
				{
					deferred.Fail(exc);
				}
			};
			promise.Failed += (s, e) =>
			{
				e.Handle();
				deferred.Fail(e.Exception);
			};
			promise.Updated += (s, e) => { deferred.Notify(e.Progress); };

			return deferred.Promise;
		}

		/// <summary>
		/// Once the source succeeds, deferred follows the promise that Deferred.WhenAll builds from
		/// dependencies, through Then(IDeferred). WhenAll is called only at that point, on the
		/// array captured from this call, so changes to its elements made earlier are seen. A
		/// source failure is forwarded without calling Handle.
		/// </summary>
		public static IPromise ThenWaitFor(this IPromise promise, params IPromise[] dependencies)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(dependencies, "dependencies");
			
			var deferred = new Deferred();
			
			promise.Succeeded += (s, e) => Deferred.WhenAll(dependencies).Then(deferred);
			promise.Failed += (s, e) => deferred.Fail(e.Exception);
			promise.Updated += (s, e) => { deferred.Notify(e.Progress); };
			
			return deferred.Promise;
		}

		/// <summary>
		/// Same as the typeless overload: the typed source's result is dropped.
		/// </summary>
		public static IPromise ThenWaitFor<T>(this IPromise<T> promise, params IPromise[] dependencies)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(dependencies, "dependencies");
			
			var deferred = new Deferred();
			
			promise.Succeeded += (s, e) => Deferred.WhenAll(dependencies).Then(deferred);
			promise.Failed += (s, e) => deferred.Fail(e.Exception);
			promise.Updated += (s, e) => { deferred.Notify(e.Progress); };
			
			return deferred.Promise;
		}

		/// <summary>
		/// The WhenAll promise's IList&lt;T&gt; result goes through the null-converter Then
		/// overload and so reaches deferred unchanged via the cast path.
		/// </summary>
		public static IPromise<IList<T>> ThenWaitFor<T>(this IPromise promise, params IPromise<T>[] dependencies)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(dependencies, "dependencies");
			
			var deferred = new Deferred<IList<T>>();
			
			promise.Succeeded += (s, e) => Deferred.WhenAll(dependencies).Then(deferred, (Func<IList<T>, IList<T>>)null);
			promise.Failed += (s, e) => deferred.Fail(e.Exception);
			promise.Updated += (s, e) => { deferred.Notify(e.Progress); };
			
			return deferred.Promise;
		}

		/// <summary>
		/// Same as above for a typed source, whose own TIn result is not kept.
		/// </summary>
		public static IPromise<IList<TDependencyType>> ThenWaitFor<TIn, TDependencyType>(this IPromise<TIn> promise, params IPromise<TDependencyType>[] dependencies)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(dependencies, "dependencies");
			
			var deferred = new Deferred<IList<TDependencyType>>();
			
			promise.Succeeded += (s, e) => Deferred.WhenAll(dependencies).Then(deferred, (Func<IList<TDependencyType>, IList<TDependencyType>>)null);
			promise.Failed += (s, e) => deferred.Fail(e.Exception);
			promise.Updated += (s, e) => { deferred.Notify(e.Progress); };
			
			return deferred.Promise;
		}

		/// <summary>
		/// Same pattern as ThenWaitFor with dependencies, except that deferred follows the promise
		/// from Deferred.WhenAny.
		/// </summary>
		public static IPromise ThenWaitForAny(this IPromise promise, params IPromise[] dependencies)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(dependencies, "dependencies");
			
			var deferred = new Deferred();
			
			promise.Succeeded += (s, e) => Deferred.WhenAny(dependencies).Then(deferred);
			promise.Failed += (s, e) => deferred.Fail(e.Exception);
			promise.Updated += (s, e) => { deferred.Notify(e.Progress); };
			
			return deferred.Promise;
		}

		public static IPromise ThenWaitForAny<T>(this IPromise<T> promise, params IPromise[] dependencies)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(dependencies, "dependencies");
			
			var deferred = new Deferred();
			
			promise.Succeeded += (s, e) => Deferred.WhenAny(dependencies).Then(deferred);
			promise.Failed += (s, e) => deferred.Fail(e.Exception);
			promise.Updated += (s, e) => { deferred.Notify(e.Progress); };
			
			return deferred.Promise;
		}

		/// <summary>
		/// deferred takes the T result of the WhenAny promise through the null-converter Then
		/// overload.
		/// </summary>
		public static IPromise<T> ThenWaitForAny<T>(this IPromise promise, params IPromise<T>[] dependencies)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(dependencies, "dependencies");
			
			var deferred = new Deferred<T>();
			
			promise.Succeeded += (s, e) => Deferred.WhenAny(dependencies).Then(deferred, (Func<T, T>)null);
			promise.Failed += (s, e) => deferred.Fail(e.Exception);
			promise.Updated += (s, e) => { deferred.Notify(e.Progress); };
			
			return deferred.Promise;
		}

		/// <summary>
		/// The typed source's TIn result is dropped, and the WhenAny result of TDependencyType is
		/// kept.
		/// </summary>
		public static IPromise<TDependencyType> ThenWaitForAny<TIn, TDependencyType>(this IPromise<TIn> promise, params IPromise<TDependencyType>[] dependencies)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(dependencies, "dependencies");
			
			var deferred = new Deferred<TDependencyType>();
			
			promise.Succeeded += (s, e) => Deferred.WhenAny(dependencies).Then(deferred, (Func<TDependencyType, TDependencyType>)null);
			promise.Failed += (s, e) => deferred.Fail(e.Exception);
			promise.Updated += (s, e) => { deferred.Notify(e.Progress); };
			
			return deferred.Promise;
		}

		/// <summary>
		/// Recovers from failure. The returned promise succeeds when the source succeeds, or, when
		/// the source fails, after handler has seen the exception. It fails only if handler throws.
		/// It hooks the source through the two-handler Then, so it receives no progress updates.
		/// </summary>
		public static IPromise Catch(this IPromise promise, Action<Exception> handler)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(handler, "handler");
			
			var deferred = new Deferred();
			promise.Then(deferred.Succeed, exc =>
			{
				// SetExceptionHandled is called on the source before handler runs, so it takes
				// effect even when handler then throws.
				promise.SetExceptionHandled();

				try
				{
					handler(exc);
					deferred.Succeed();
				}
				catch (Exception e)
				{
					deferred.Fail(e);
				}
			});
			return deferred.Promise;
		}

		/// <summary>
		/// Both the pass-through of success and the recovery run as tasks on taskScheduler.
		/// </summary>
		public static IPromise Catch(this IPromise promise, ITaskScheduler taskScheduler, Action<Exception> handler)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(taskScheduler, "taskScheduler");
			Guard.Argument.IsNotNull(handler, "handler");
			
			var deferred = new Deferred();
			promise.Then(taskScheduler, deferred.Succeed, exc =>
			{
				promise.SetExceptionHandled();

				try
				{
					handler(exc);
					deferred.Succeed();
				}
				catch (Exception e)
				{
					deferred.Fail(e);
				}
			});
			return deferred.Promise;
		}

		/// <summary>
		/// Only a failure whose exception is a TException or a subclass reaches handler. Any other
		/// exception, such as an InvalidOperationException under Catch&lt;ArgumentException&gt;,
		/// fails the returned promise with the original exception. SetExceptionHandled is still
		/// called on the source in that case.
		/// </summary>
		public static IPromise Catch<TException>(this IPromise promise, Action<TException> handler) where TException : Exception
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(handler, "handler");
			
			var deferred = new Deferred();
			promise.Then(deferred.Succeed, exc =>
			{
				promise.SetExceptionHandled();

				try
				{
					if (exc is TException)
					{
						handler((TException)exc);
						deferred.Succeed();
					}
					else
					{
						deferred.Fail(exc);
					}
				}
				catch (Exception e)
				{
					deferred.Fail(e);
				}
			});
			return deferred.Promise;
		}

		/// <summary>
		/// This is the scheduled form of the filtered Catch, with the type test and handler running
		/// in a queued task.
		/// </summary>
		public static IPromise Catch<TException>(this IPromise promise, ITaskScheduler taskScheduler, Action<TException> handler) where TException : Exception
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(taskScheduler, "taskScheduler");
			Guard.Argument.IsNotNull(handler, "handler");
			
			var deferred = new Deferred();
			promise.Then(taskScheduler, deferred.Succeed, exc =>
			{
				promise.SetExceptionHandled();

				try
				{
					if (exc is TException)
					{
						handler((TException)exc);
						deferred.Succeed();
					}
					else
					{
						deferred.Fail(exc);
					}
				}
				catch (Exception e)
				{
					deferred.Fail(e);
				}
			});
			return deferred.Promise;
		}

		/// <summary>
		/// Replaces a failure with a value. If the source fails and handler returns 0, the returned
		/// promise succeeds with 0, while a source success passes its own result through.
		/// </summary>
		public static IPromise<T> Catch<T>(this IPromise<T> promise, Func<Exception, T> handler)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(handler, "handler");

			var deferred = new Deferred<T>();
			promise.Then(deferred.Succeed, exc =>
			{
				promise.SetExceptionHandled();
				try
				{
					deferred.Succeed(handler(exc));
				}
				catch (Exception e)
				{
					deferred.Fail(e);
				}
			});
			return deferred.Promise;
		}

		/// <summary>
		/// This is the scheduled form of the value-recovering Catch.
		/// </summary>
		public static IPromise<T> Catch<T>(this IPromise<T> promise, ITaskScheduler taskScheduler, Func<Exception, T> handler)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(taskScheduler, "taskScheduler");
			Guard.Argument.IsNotNull(handler, "handler");

			var deferred = new Deferred<T>();
			promise.Then(taskScheduler, deferred.Succeed, exc =>
			{
				promise.SetExceptionHandled();
				try
				{
					deferred.Succeed(handler(exc));
				}
				catch (Exception e)
				{
					deferred.Fail(e);
				}
			});
			return deferred.Promise;
		}

		/// <summary>
		/// Combines the type filter with value recovery. A matching exception yields handler's
		/// value, and any other exception fails the returned promise.
		/// </summary>
		public static IPromise<T> Catch<T, TException>(this IPromise<T> promise, Func<TException, T> handler) where TException : Exception
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(handler, "handler");
			
			var deferred = new Deferred<T>();
			promise.Then(deferred.Succeed, exc =>
			{
				promise.SetExceptionHandled();
				try
				{
					if (exc is TException)
					{
						deferred.Succeed(handler((TException)exc));
					}
					else
					{
						deferred.Fail(exc);
					}
				}
				catch (Exception e)
				{
					deferred.Fail(e);
				}
			});
			return deferred.Promise;
		}

		/// <summary>
		/// This is the scheduled form of the filtered value-recovering Catch.
		/// </summary>
		public static IPromise<T> Catch<T, TException>(this IPromise<T> promise, ITaskScheduler taskScheduler, Func<TException, T> handler) where TException : Exception
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(taskScheduler, "taskScheduler");
			Guard.Argument.IsNotNull(handler, "handler");
			
			var deferred = new Deferred<T>();
			promise.Then(taskScheduler, deferred.Succeed, exc =>
			{
				promise.SetExceptionHandled();
				try
				{
					if (exc is TException)
					{
						deferred.Succeed(handler((TException)exc));
					}
					else
					{
						deferred.Fail(exc);
					}
				}
				catch (Exception e)
				{
					deferred.Fail(e);
				}
			});
			return deferred.Promise;
		}

		/// <summary>
		/// Recovers with another asynchronous operation: the returned promise follows the promise
		/// that handler returns, through Then(IDeferred). A source success passes straight through,
		/// but the source's own progress is not forwarded.
		/// </summary>
		public static IPromise CatchAndWaitFor(this IPromise promise, Func<Exception, IPromise> handler)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(handler, "handler");
			
			var deferred = new Deferred();
			promise.Then(deferred.Succeed, exc =>
			{
				promise.SetExceptionHandled();
				try
				{
					handler(exc).Then(deferred);
				}
				catch (Exception e)
				{
					deferred.Fail(e);
				}
			});
			return deferred.Promise;
		}

		/// <summary>
		/// Scheduled form: handler and the linking step run in a queued task.
		/// </summary>
		public static IPromise CatchAndWaitFor(this IPromise promise, ITaskScheduler taskScheduler, Func<Exception, IPromise> handler)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(taskScheduler, "taskScheduler");
			Guard.Argument.IsNotNull(handler, "handler");
			
			var deferred = new Deferred();
			promise.Then(taskScheduler, deferred.Succeed, exc =>
			{
				promise.SetExceptionHandled();
				try
				{
					handler(exc).Then(deferred);
				}
				catch (Exception e)
				{
					deferred.Fail(e);
				}
			});
			return deferred.Promise;
		}

		/// <summary>
		/// Only a TException starts the recovery operation. Any other exception fails the returned
		/// promise directly.
		/// </summary>
		public static IPromise CatchAndWaitFor<TException>(this IPromise promise, Func<TException, IPromise> handler) where TException : Exception
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(handler, "handler");
			
			var deferred = new Deferred();
			promise.Then(deferred.Succeed, exc =>
			{
				promise.SetExceptionHandled();
				try
				{
					if (exc is TException)
					{
						handler((TException)exc).Then(deferred);
					}
					else
					{
						deferred.Fail(exc);
					}
				}
				catch (Exception e)
				{
					deferred.Fail(e);
				}
			});
			return deferred.Promise;
		}

		/// <summary>
		/// This is the scheduled form of the filtered CatchAndWaitFor.
		/// </summary>
		public static IPromise CatchAndWaitFor<TException>(this IPromise promise, ITaskScheduler taskScheduler, Func<TException, IPromise> handler) where TException : Exception
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(taskScheduler, "taskScheduler");
			Guard.Argument.IsNotNull(handler, "handler");
			
			var deferred = new Deferred();
			promise.Then(taskScheduler, deferred.Succeed, exc =>
			{
				promise.SetExceptionHandled();
				try
				{
					if (exc is TException)
					{
						handler((TException)exc).Then(deferred);
					}
					else
					{
						deferred.Fail(exc);
					}
				}
				catch (Exception e)
				{
					deferred.Fail(e);
				}
			});
			return deferred.Promise;
		}

		/// <summary>
		/// The recovery promise's T result passes through the null-converter Then overload and
		/// lands unchanged on deferred.
		/// </summary>
		public static IPromise<T> CatchAndWaitFor<T>(this IPromise<T> promise, Func<Exception, IPromise<T>> handler)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(handler, "handler");
			
			var deferred = new Deferred<T>();
			promise.Then(deferred.Succeed, exc =>
			{
				promise.SetExceptionHandled();
				try
				{
					handler(exc).Then(deferred, (Func<T, T>)null);
				}
				catch (Exception e)
				{
					deferred.Fail(e);
				}
			});
			return deferred.Promise;
		}

		/// <summary>
		/// This is the scheduled form of the typed CatchAndWaitFor.
		/// </summary>
		public static IPromise<T> CatchAndWaitFor<T>(this IPromise<T> promise, ITaskScheduler taskScheduler, Func<Exception, IPromise<T>> handler)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(taskScheduler, "taskScheduler");
			Guard.Argument.IsNotNull(handler, "handler");
			
			var deferred = new Deferred<T>();
			promise.Then(taskScheduler, deferred.Succeed, exc =>
			{
				promise.SetExceptionHandled();
				try
				{
					handler(exc).Then(deferred, (Func<T, T>)null);
				}
				catch (Exception e)
				{
					deferred.Fail(e);
				}
			});
			return deferred.Promise;
		}

		/// <summary>
		/// Typed and filtered: a matching exception hands off to handler's promise, and any other
		/// exception fails the result.
		/// </summary>
		public static IPromise<T> CatchAndWaitFor<T, TException>(this IPromise<T> promise, Func<TException, IPromise<T>> handler) where TException : Exception
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(handler, "handler");
			
			var deferred = new Deferred<T>();
			promise.Then(deferred.Succeed, exc =>
			{
				promise.SetExceptionHandled();
				try
				{
					if (exc is TException)
					{
						handler((TException)exc).Then(deferred, (Func<T, T>)null);
					}
					else
					{
						deferred.Fail(exc);
					}
				}
				catch (Exception e)
				{
					deferred.Fail(e);
				}
			});
			return deferred.Promise;
		}

		/// <summary>
		/// This is the scheduled form of the typed filtered CatchAndWaitFor.
		/// </summary>
		public static IPromise<T> CatchAndWaitFor<T, TException>(this IPromise<T> promise, ITaskScheduler taskScheduler, Func<TException, IPromise<T>> handler) where TException : Exception
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(taskScheduler, "taskScheduler");
			Guard.Argument.IsNotNull(handler, "handler");
			
			var deferred = new Deferred<T>();
			promise.Then(taskScheduler, deferred.Succeed, exc =>
			{
				promise.SetExceptionHandled();
				try
				{
					if (exc is TException)
					{
						handler((TException)exc).Then(deferred, (Func<T, T>)null);
					}
					else
					{
						deferred.Fail(exc);
					}
				}
				catch (Exception e)
				{
					deferred.Fail(e);
				}
			});
			return deferred.Promise;
		}

		/// <summary>
		/// Blocks the calling thread until the source completes, then rethrows its exception if it
		/// failed.
		/// </summary>
		public static void GetResult(this IPromise promise)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			promise.Wait();
			promise.ThrowIfFailed();
		}

		/// <summary>
		/// The milliseconds become a TimeSpan, so 1500 gives a timeout of 1.5 seconds.
		/// </summary>
		public static void GetResult(this IPromise promise, double milliseconds)
		{
			GetResult(promise, TimeSpan.FromMilliseconds(milliseconds));
		}

		/// <summary>
		/// Wait returns once the timeout has elapsed, whether or not the promise finished, so
		/// IsCompleted decides between TimeoutException and the normal result path.
		/// </summary>
		public static void GetResult(this IPromise promise, TimeSpan timeout)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			
			promise.Wait(timeout);
			if (!promise.IsCompleted)
				throw new TimeoutException();
				
			promise.ThrowIfFailed();
		}

		/// <summary>
		/// Result is read only after ThrowIfFailed, so a failed promise throws instead of returning
		/// a value.
		/// </summary>
		public static T GetResult<T>(this IPromise<T> promise)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			promise.Wait();
			promise.ThrowIfFailed();
			return promise.Result;
		}

		public static T GetResult<T>(this IPromise<T> promise, double milliseconds)
		{
			return GetResult(promise, TimeSpan.FromMilliseconds(milliseconds));
		}

		/// <summary>
		/// A promise still pending after timeout raises TimeoutException before Result is touched.
		/// </summary>
		public static T GetResult<T>(this IPromise<T> promise, TimeSpan timeout)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			
			promise.Wait(timeout);
			if (!promise.IsCompleted)
				throw new TimeoutException();
				
			promise.ThrowIfFailed();
			
			return promise.Result;
		}

		/// <summary>
		/// When IsFailed is false, nothing happens. Otherwise the stored exception object itself is
		/// thrown, which restarts its stack trace at this point.
		/// </summary>
		public static void ThrowIfFailed(this IPromise promise)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			
			if (promise.IsFailed)
			{
				throw promise.Exception;
			}
		}

		public static void ThrowIfFailed<T>(this IPromise<T> promise)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			
			if (promise.IsFailed)
			{
				throw promise.Exception;
			}
		}

		/// <summary>
		/// handler runs on either outcome, receiving the exception or null on success, and the
		/// returned promise then takes the same outcome unless handler throws. No Updated handler
		/// is attached, so progress does not pass through.
		/// </summary>
		public static IPromise Always(this IPromise promise, Action<Exception> handler)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(handler, "handler");
			
			var deferred = new Deferred();
			
			promise.Succeeded += (s, e) => AlwaysHandle(deferred, e, handler);
			promise.Failed += (s, e) => AlwaysHandle(deferred, e, handler);
			
			return deferred.Promise;
		}

		/// <summary>
		/// Both outcomes queue AlwaysHandle on taskScheduler, and the event args are captured for
		/// the task.
		/// </summary>
		public static IPromise Always(this IPromise promise, ITaskScheduler taskScheduler, Action<Exception> handler)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(taskScheduler, "taskScheduler");
			Guard.Argument.IsNotNull(handler, "handler");
			
			var deferred = new Deferred();
			
			promise.Succeeded += (s, e) => taskScheduler.QueueTask(() => AlwaysHandle(deferred, e, handler));
			promise.Failed += (s, e) => taskScheduler.QueueTask(() => AlwaysHandle(deferred, e, handler));
			
			return deferred.Promise;
		}

		/// <summary>
		/// handler receives both the result and the exception from the args. On success, the
		/// returned promise carries the source's result.
		/// </summary>
		public static IPromise<T> Always<T>(this IPromise<T> promise, Action<T, Exception> handler)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(handler, "handler");
			
			var deferred = new Deferred<T>();
			
			promise.Succeeded += (s, e) => AlwaysHandle(deferred, e, handler);
			promise.Failed += (s, e) => AlwaysHandle(deferred, e, handler);
			
			return deferred.Promise;
		}

		public static IPromise<T> Always<T>(this IPromise<T> promise, ITaskScheduler taskScheduler, Action<T, Exception> handler)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(taskScheduler, "taskScheduler");
			Guard.Argument.IsNotNull(handler, "handler");
			
			var deferred = new Deferred<T>();
			
			promise.Succeeded += (s, e) => taskScheduler.QueueTask(() => AlwaysHandle(deferred, e, handler));
			promise.Failed += (s, e) => taskScheduler.QueueTask(() => AlwaysHandle(deferred, e, handler));
			
			return deferred.Promise;
		}

		/// <summary>
		/// A null Exception is read as success. handler runs before the outcome is copied, so a
		/// throw from it replaces the outcome: a source that succeeded still yields a failed
		/// promise carrying handler's exception. On failure, Handle is called on the source args
		/// before the exception is forwarded.
		/// </summary>
		private static void AlwaysHandle(Deferred deferred, ResultEventArgs resultArgs, Action<Exception> handler)
		{
			try
			{
				handler(resultArgs.Exception);
				if (resultArgs.Exception == null)
				{
					deferred.Succeed();
				}
				else
				{
					resultArgs.Handle();
					deferred.Fail(resultArgs.Exception);
				}
			}
			catch (Exception exc)
			{
				deferred.Fail(exc);
			}
		}

		/// <summary>
		/// Same logic for typed promises; a success passes resultArgs.Result on unchanged.
		/// </summary>
		private static void AlwaysHandle<T>(Deferred<T> deferred, ResultEventArgs<T> resultArgs, Action<T, Exception> handler)
		{
			try
			{
				handler(resultArgs.Result, resultArgs.Exception);
				if (resultArgs.Exception == null)
				{
					deferred.Succeed(resultArgs.Result);
				}
				else
				{
					resultArgs.Handle();
					deferred.Fail(resultArgs.Exception);
				}
			}
			catch (Exception exc)
			{
				deferred.Fail(exc);
			}
		}

		/// <summary>
		/// Moves completion onto schedulers. Success is queued on scheduler, failure on
		/// failScheduler and updates on notifyScheduler, and each of the last two falls back to
		/// scheduler when null. With only scheduler given, all three go there. Handle is not called
		/// on a failure.
		/// </summary>
		public static IPromise ThenResumeOn(this IPromise promise, ITaskScheduler scheduler, ITaskScheduler failScheduler = null, ITaskScheduler notifyScheduler = null)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(scheduler, "scheduler");
			
			var deferred = new Deferred();
			promise.Succeeded += (s, e) => scheduler.QueueTask(() => deferred.Succeed());
			promise.Failed += (s, e) => (failScheduler ?? scheduler).QueueTask(() => deferred.Fail(e.Exception));
			promise.Updated += (s, e) => (notifyScheduler ?? scheduler).QueueTask(() => deferred.Notify(e.Progress));
			return deferred.Promise;
		}

		public static IPromise<T> ThenResumeOn<T>(this IPromise<T> promise, ITaskScheduler scheduler, ITaskScheduler failScheduler = null, ITaskScheduler notifyScheduler = null)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			Guard.Argument.IsNotNull(scheduler, "scheduler");
			
			var deferred = new Deferred<T>();
			promise.Succeeded += (s, e) => scheduler.QueueTask(() => deferred.Succeed(e.Result));
			promise.Failed += (s, e) => (failScheduler ?? scheduler).QueueTask(() => deferred.Fail(e.Exception));
			promise.Updated += (s, e) => (notifyScheduler ?? scheduler).QueueTask(() => deferred.Notify(e.Progress));
			
			return deferred.Promise;
		}

		/// <summary>
		/// Returns at once for a promise that is already complete. Otherwise it blocks on a
		/// ManualResetEvent that the Always handler sets on either outcome. Because it goes through
		/// Always, Handle is called on a failed source's args.
		/// </summary>
		public static IPromise Wait(this IPromise promise)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			
			if (!promise.IsCompleted)
			{
				var signal = new ManualResetEvent(false);
				promise.Always(exc => signal.Set());
				signal.WaitOne();
			}
			
			return promise;
		}

		/// <summary>
		/// Returns after at most milliseconds even if the promise is still pending, so callers must
		/// test IsCompleted. Following WaitHandle.WaitOne, a value of -1 waits without limit.
		/// </summary>
		public static IPromise Wait(this IPromise promise, int milliseconds)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			
			if (!promise.IsCompleted)
			{
				var signal = new ManualResetEvent(false);
				promise.Always(exc => signal.Set());
				signal.WaitOne(milliseconds);
			}
			
			return promise;
		}

		/// <summary>
		/// TimeSpan form of the bounded wait; the promise is returned whether or not it completed.
		/// </summary>
		public static IPromise Wait(this IPromise promise, TimeSpan timeSpan)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			
			if (!promise.IsCompleted)
			{
				var signal = new ManualResetEvent(false);
				promise.Always(exc => signal.Set());
				signal.WaitOne(timeSpan);
			}
			
			return promise;
		}

		/// <summary>
		/// Typed form, which waits through the two-argument Always overload.
		/// </summary>
		public static IPromise<T> Wait<T>(this IPromise<T> promise)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			
			if (!promise.IsCompleted)
			{
				var signal = new ManualResetEvent(false);
				promise.Always((result, exc) => signal.Set());
				signal.WaitOne();
			}
			
			return promise;
		}

		public static IPromise<T> Wait<T>(this IPromise<T> promise, int milliseconds)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			
			if (!promise.IsCompleted)
			{
				var signal = new ManualResetEvent(false);
				promise.Always((result, exc) => signal.Set());
				signal.WaitOne(milliseconds);
			}
			
			return promise;
		}

		public static IPromise<T> Wait<T>(this IPromise<T> promise, TimeSpan timeSpan)
		{
			Guard.Argument.IsNotNull(promise, "promise");
			
			if (!promise.IsCompleted)
			{
				var signal = new ManualResetEvent(false);
				promise.Always((result, exc) => signal.Set());
				signal.WaitOne(timeSpan);
			}
			
			return promise;
		}

		/// <summary>
		/// Makes a typeless promise usable with await. The awaiter checks IsCompleted, registers
		/// the continuation through OnCompleted when needed, and GetResult then rethrows a failure
		/// at the await.
		/// </summary>
		public static PromiseAwaiter GetAwaiter(this IPromise promise)
		{
			return new PromiseAwaiter(promise);
		}

		public static PromiseAwaiter<T> GetAwaiter<T>(this IPromise<T> promise)
		{
			return new PromiseAwaiter<T>(promise);
		}

		public struct PromiseAwaiter : INotifyCompletion
		{
			private IPromise promise;

			public PromiseAwaiter(IPromise promise)
			{
				this.promise = promise;
			}

			public Boolean IsCompleted
			{
				get { return this.promise.IsCompleted; }
			}

			/// <summary>
			/// Delegates to the blocking GetResult extension, so a failed promise rethrows its
			/// exception at the await.
			/// </summary>
			public void GetResult()
			{
				this.promise.GetResult();
			}

			/// <summary>
			/// The continuation runs inside the Always handler with no scheduler, so code after the
			/// await resumes on whichever thread raises the promise's Succeeded or Failed event.
			/// </summary>
			public void OnCompleted(Action continuation)
			{
				this.promise.Always(exc => continuation());
			}
		}

		public struct PromiseAwaiter<T> : INotifyCompletion
		{
			private IPromise<T> promise;

			public PromiseAwaiter(IPromise<T> promise)
			{
				this.promise = promise;
			}

			public Boolean IsCompleted
			{
				get { return this.promise.IsCompleted; }
			}

			/// <summary>
			/// Returns the promise's result or rethrows its failure through the blocking GetResult
			/// extension.
			/// </summary>
			public T GetResult()
			{
				return this.promise.GetResult();
			}

			public void OnCompleted(Action continuation)
			{
				// As in the typeless awaiter, the continuation runs inline in the Always handler
				// and ignores the result and exception it is given.
				this.promise.Always((result, exc) => continuation());
			}
		}
	}
}
