/*
 * Keeps actions in a list sorted by ascending priority and runs them from the end, so the highest
 * priority value runs first. Every public Enqueue overload wraps its delegate into a
 * Func<ITimeConstraint, bool> and a Request, and the overload without a priority uses 0. Between
 * BeginBulkEnqueue and disposing the returned token, requests are appended unsorted, and the list
 * is sorted once on dispose. A request whose runner returns false is removed and inserted again by
 * its priority.
 */
namespace Turbine.Threading
{
	using System;
	using System.Collections.Generic;

	using Turbine.Collections;

	public class ActionPriorityQueue : ActionQueueBase
	{
		public override int Count
			=> requests.Count;

		private bool isBulkEnqueueing;

		private List<Request> requests = new List<Request>();

		public ActionPriorityQueue()
		{
			requests = new List<Request>();
		}

		public ActionPriorityQueue(int capacity)
		{
			requests = new List<Request>(capacity);
		}

		public override void Enqueue(Func<ITimeConstraint, bool> func)
		{
			Enqueue(func, 0);
		}

		public void Enqueue(Action action, int priority)
		{
			Enqueue(ts => { action(); return true; }, priority);
		}

		public void Enqueue(Action<ITimeConstraint> action, int priority)
		{
			Enqueue(ts => { action(ts); return true; }, priority);
		}

		public void Enqueue(Func<bool> action, int priority)
		{
			Enqueue(ts => action(), priority);
		}

		public void Enqueue(Func<ITimeConstraint, bool> action, int priority)
		{
			Guard.Argument.IsNotNull(action, nameof(action));

			var request = new Request(action, priority);
			Enqueue(request);
		}

		private void Enqueue(Request request)
		{
			// Fast mode for add.
			if (isBulkEnqueueing)
			{
				// Unsorted.
				requests.Add(request);
				return;
			}

			// Outside bulk mode the request goes to the index GetLowerBound reports for its
			// priority; a negative result is complemented to get the insert index.
			var insertPoint = requests.GetLowerBound(request, RequestPriorityComparer.Default);
			if (insertPoint < 0)
				insertPoint = ~insertPoint;

			requests.Insert(insertPoint, request);
		}

		/// <summary>
		/// Call BeginBulkEnqueue followed by bulk of Enqueue operations and call Dispose on the return IDisposable token to resume regular add.
		/// </summary>
		public IDisposable BeginBulkEnqueue()
		{
			isBulkEnqueueing = true;
			return new BulkEnqueueDisposable(this);
		}

		private void EndBulkEnqueue()
		{
			isBulkEnqueueing = false;
			// List.Sort is not stable, so requests of equal priority may change their relative
			// order here.
			requests.Sort(RequestPriorityComparer.Default);
		}

		protected override bool ProcessAction(ITimeConstraint timeConstraint)
		{
			if (requests.Count == 0)
				return false;

			// Once sorted, the last element has the highest priority; during bulk mode it is
			// simply the most recently appended request. Removing at the last index shifts no
			// other elements.
			var actionIndex = requests.Count - 1;
			var request = requests[actionIndex];
			requests.RemoveAt(actionIndex);

			if (!ActionRunner(timeConstraint, request.Action))
			{
				// Put it back at end of queue.
				Enqueue(request);
				return false;
			}

			return true;
		}

		private readonly struct Request
		{
			public Func<ITimeConstraint, bool> Action
			{
				get;
			}

			public int Priority
			{
				get;
			}

			public Request(Func<ITimeConstraint, bool> action, int priority)
			{
				Action = action;
				Priority = priority;
			}
		}

		private class RequestPriorityComparer : IComparer<Request>
		{
			public static readonly IComparer<Request> Default = new RequestPriorityComparer();

			public int Compare(Request x, Request y)
			{
				return x.Priority.CompareTo(y.Priority);
			}
		}

		private readonly struct BulkEnqueueDisposable : IDisposable
		{
			public ActionPriorityQueue Owner
			{
				get;
			}

			public BulkEnqueueDisposable(ActionPriorityQueue owner)
			{
				Owner = owner;
			}

			public void Dispose()
			{
				// Repair priority queue upon exiting disposable.
				Owner.EndBulkEnqueue();
			}
		}
	}
}
