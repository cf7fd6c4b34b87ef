/*
 * Base for the action queues: subclasses store Func<ITimeConstraint, bool> delegates and implement
 * ProcessAction, and Process calls it until the queue is empty or the constraint expires.
 * ActionRunner decides how each delegate is invoked: DefaultRunner lets exceptions propagate, and
 * SafeRunner swallows them and returns true, so a throwing action counts as done.
 */
namespace Turbine.Threading
{
	using System;
	using System.Diagnostics;

	public abstract class ActionQueueBase : IActionQueue
	{
		public ActionRunner ActionRunner { get; set; } = DefaultRunner;

		protected Stopwatch timer = new Stopwatch();

		public abstract int Count { get; }

		public abstract void Enqueue(Func<ITimeConstraint, bool> func);

		protected abstract bool ProcessAction(ITimeConstraint timeConstraint);

		public static bool DefaultRunner(ITimeConstraint timeConstraint, Func<ITimeConstraint, bool> action)
		{
			return action(timeConstraint);
		}

		public static bool SafeRunner(ITimeConstraint timeConstraint, Func<ITimeConstraint, bool> action)
		{
			try {
				return action(timeConstraint);
			}
			catch {
				// Let the runner return because action is invalid.
			}

			return true; // Remove not expected exception invalid actions.
		}

		public virtual void Process(ITimeConstraint timeConstraint)
		{
			if (Count == 0)
				return;

			timer.Reset();
			timer.Start();

			while (Count > 0 && !timeConstraint.HasExpired) {
				ProcessAction(timeConstraint);
			}
		}
	}
}
