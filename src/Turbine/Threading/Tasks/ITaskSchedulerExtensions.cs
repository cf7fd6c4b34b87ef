using System;
using Turbine.Threading.Deferrable;

namespace Turbine.Threading.Tasks
{
	public static class ITaskSchedulerExtensions
	{
		/// <summary>
		/// Queues the action on the scheduler; the promise completes when it has run.
		/// </summary>
		public static IPromise Start(this ITaskScheduler taskScheduler, Action action)
		{
			return Deferred.Start(taskScheduler, action);
		}

		/// <summary>
		/// Queues the function on the scheduler; the promise gives its result.
		/// </summary>
		public static IPromise<T> Start<T>(this ITaskScheduler taskScheduler, Func<T> function)
		{
			return Deferred.Start(taskScheduler, function);
		}
	}
}
