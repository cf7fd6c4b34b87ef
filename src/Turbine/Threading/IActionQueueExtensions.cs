/*
 * Adapts plain delegates to the queue's Func<ITimeConstraint, bool> form. The Action overloads
 * always return true, so each counts as done after one run, while a Func<bool> can return false to
 * be retried.
 */
namespace Turbine.Threading
{
	using System;

	public static class IActionQueueExtensions
	{
		public static void Enqueue(this IActionQueue actionQueue, Action action)
		{
			actionQueue.Enqueue(ts => { action(); return true; });
		}

		public static void Enqueue(this IActionQueue actionQueue, Action<ITimeConstraint> action)
		{
			actionQueue.Enqueue(ts => { action(ts); return true; });
		}

		public static void Enqueue(this IActionQueue actionQueue, Func<bool> func)
		{
			actionQueue.Enqueue(ts => func());
		}
	}
}
