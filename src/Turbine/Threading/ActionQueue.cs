namespace Turbine.Threading
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// This class is responsible for the queuing of actions.
	/// When the Enqueued Actions returns true for a sucessful result,
	/// the function will be dequeued from the queue.
	/// </summary>
	public class ActionQueue : ActionQueueBase
	{
		public override int Count
			=> requests.Count;

		private Queue<Func<ITimeConstraint, bool>> requests = new Queue<Func<ITimeConstraint, bool>>();

		public ActionQueue()
		{
			requests = new Queue<Func<ITimeConstraint, bool>>();
		}

		public ActionQueue(int capacity)
		{
			requests = new Queue<Func<ITimeConstraint, bool>>(capacity);
		}

		public override void Enqueue(Func<ITimeConstraint, bool> func)
		{
			Guard.Argument.IsNotNull(func, nameof(func));

			// Enqueue the new action.
			requests.Enqueue(func);
		}

		protected override bool ProcessAction(ITimeConstraint timeConstraint)
		{
			// Peek throws on an empty queue. This is only reached through Process, which checks
			// Count first.
			var action = requests.Peek();

			// Take next available action.
			if (action == null)
				return false;

			// Execute the action.
			if (!ActionRunner(timeConstraint, action)) {
				// The head stays in place, so Process keeps retrying the same action until it
				// succeeds or the time constraint expires.
				return false; // Do not remove the action, it failed and must be retried later.
			}

			requests.Dequeue();
			return true;
		}
	}
}
