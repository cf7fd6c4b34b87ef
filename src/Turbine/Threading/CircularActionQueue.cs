namespace Turbine.Threading
{
	using System;
	using System.Collections.Generic;

	using Turbine.Collections;

	/// <summary>
	/// Processes requests in a round-robin way.
	/// </summary>
	/// <remarks>
	/// Requests processed with this queue don't guarantee a specific processing order and can't be removed while being processed.
	/// </remarks>
	public class CircularActionQueue : ActionQueueBase
	{
		private int currentProcessingIndex;
		private bool maintainOrdering;
		public override int Count
			=> requests.Count;

		private IList<Func<ITimeConstraint, bool>> requests = new List<Func<ITimeConstraint, bool>>();

		public CircularActionQueue()
		{
		}

		public CircularActionQueue(bool maintainOrdering)
			=> this.maintainOrdering = maintainOrdering;

		public override void Enqueue(Func<ITimeConstraint, bool> func)
		{
			Guard.Argument.IsNotNull(func, nameof(func));

			// Just add the item.
			requests.Add(func);
		}

		public override void Process(ITimeConstraint timeConstraint)
		{
			if (Count == 0)
				return;

			timer.Reset();
			timer.Start();

			// protect against long-standing actions continuing to fail
			var countdown = Count;

			// Countdown caps one pass at the number of requests present on entry. Failing actions
			// therefore cannot spin the loop until the time budget expires.
			while (Count > 0 && countdown-- > 0 && !timeConstraint.HasExpired) {
				ProcessAction(timeConstraint);
			}
		}

		protected override bool ProcessAction(ITimeConstraint timeConstraint)
		{
			if (Count == 0)
				return false;

			var action = requests[currentProcessingIndex];

			// Execute the action.
			if (!ActionRunner(timeConstraint, action)) {
				// A failed action is skipped for now and the cursor moves to the next one,
				// wrapping around at the end.
				currentProcessingIndex = (currentProcessingIndex + 1) % Count;
				return false; // Do not remove the action, it failed and must be retried later.
			}

			// Without ordering, RemoveUnordered moves another element into this slot. That element
			// runs next, so visiting order is not preserved.
			if (maintainOrdering)
				requests.RemoveAt(currentProcessingIndex); // O(n) runtime, but ordering is kept.
			else
				requests.RemoveUnordered(currentProcessingIndex); // O(1) runtime, but ordering not is kept.

			// After a removal the index may equal Count. For example, removing index 2 of 3 wraps
			// back to 0.
			if (Count == 0)
				currentProcessingIndex = 0;
			else
				currentProcessingIndex %= Count;

			return true;
		}
	}
}
