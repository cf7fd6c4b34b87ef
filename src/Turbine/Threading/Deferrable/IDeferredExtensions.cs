/*
 * Runs work through an ITaskScheduler, reports the outcome through an IDeferred and returns the
 * deferred's promise at once. Run completes the deferred from the work itself: a normal return
 * succeeds it, with the function's value in the generic form, and an exception fails it. WaitFor
 * instead calls a factory and forwards the outcome of the promise that factory returns. Overloads
 * without a scheduler use ImmediateTaskScheduler.
 */
namespace Turbine.Threading.Deferrable
{
	using System;

	using Tasks;

	public static class IDeferredExtensions
	{
		public static IPromise Run(this IDeferred deferred, Action action)
		{
			return Run(deferred, ImmediateTaskScheduler.Instance, action);
		}

		public static IPromise Run(this IDeferred deferred, ITaskScheduler taskScheduler, Action action)
		{
			Guard.Argument.IsNotNull(deferred, nameof(deferred));
			Guard.Argument.IsNotNull(taskScheduler, nameof(taskScheduler));
			Guard.Argument.IsNotNull(action, nameof(action));

			// With the immediate scheduler this body runs before QueueTask returns, so the
			// returned promise is already completed.
			taskScheduler.QueueTask(() => {
				try {
					action();
					deferred.Succeed();
				}
				catch (Exception exception) {
					deferred.Fail(exception);
				}
			});

			return deferred.Promise;
		}

		public static IPromise<T> Run<T>(this IDeferred<T> deferred, Func<T> function)
		{
			return Run(deferred, ImmediateTaskScheduler.Instance, function);
		}

		public static IPromise<T> Run<T>(this IDeferred<T> deferred, ITaskScheduler taskScheduler, Func<T> function)
		{
			Guard.Argument.IsNotNull(deferred, nameof(deferred));
			Guard.Argument.IsNotNull(taskScheduler, nameof(taskScheduler));
			Guard.Argument.IsNotNull(function, nameof(function));

			taskScheduler.QueueTask(() => {
				try {
					deferred.Succeed(function());
				}
				catch (Exception exception) {
					deferred.Fail(exception);
				}
			});

			return deferred.Promise;
		}

		public static IPromise WaitFor(this IDeferred deferred, Func<IPromise> action)
		{
			return WaitFor(deferred, ImmediateTaskScheduler.Instance, action);
		}

		public static IPromise WaitFor(this IDeferred deferred, ITaskScheduler taskScheduler, Func<IPromise> action)
		{
			Guard.Argument.IsNotNull(deferred, nameof(deferred));
			Guard.Argument.IsNotNull(taskScheduler, nameof(taskScheduler));
			Guard.Argument.IsNotNull(action, nameof(action));

			taskScheduler.QueueTask(() => {
				try {
					// If the factory returns null, nothing here completes the deferred. A non-null
					// promise is linked to it through Then, and a factory that throws fails it
					// directly.
					var promise = action();
					if (promise != null)
						promise.Then(deferred);
				}
				catch (Exception exception) {
					deferred.Fail(exception);
				}
			});

			return deferred.Promise;
		}

		public static IPromise<T> WaitFor<T>(this IDeferred<T> deferred, Func<IPromise<T>> action)
		{
			return WaitFor(deferred, ImmediateTaskScheduler.Instance, action);
		}

		public static IPromise<T> WaitFor<T>(this IDeferred<T> deferred, ITaskScheduler taskScheduler, Func<IPromise<T>> action)
		{
			Guard.Argument.IsNotNull(deferred, nameof(deferred));
			Guard.Argument.IsNotNull(taskScheduler, nameof(taskScheduler));
			Guard.Argument.IsNotNull(action, nameof(action));

			taskScheduler.QueueTask(() => {
				try {
					var promise = action();
					if (promise != null)
						promise.Then(deferred);
				}
				catch (Exception exception) {
					deferred.Fail(exception);
				}
			});

			return deferred.Promise;
		}
	}
}
