/*
 * Keeps pending residency requests in a list sorted by RequestStateComparer, so the last element
 * is the next request to serve. Callers peek that tail, then dequeue it. Disposal fails any
 * requests still queued.
 */
using System;
using System.Collections.Generic;
using Turbine;
using Turbine.Collections;

namespace Turbine.Resources.ResidencyManagerInternals
{
	internal class RequestQueue : DisposableObject
	{
		object requestQueueLock = new object();
		IList<RequestState> requests = new List<RequestState>();

		public int Count { get { return requests.Count; } }

		protected override void OnDisposed()
		{
			if (requests.Count > 0)
			{
				// One shared exception fails each leftover request, so its promise completes
				// rather than staying pending.
				var objectDisposedException = new ObjectDisposedException("RequestQueue");
				foreach (var requestState in requests)
				{
					requestState.Fail(objectDisposedException);
				}
			}

			requestQueueLock = null;
			requests = null;
			base.OnDisposed();
		}

		public void Enqueue(RequestState requestState)
		{
			Guard.Argument.IsNotNull(requestState, "requestState");
			lock (requestQueueLock)
			{
				// A negative search result is complemented into an insertion index, as with
				// List.BinarySearch, which keeps the list sorted.
				var insertIndex = requests.GetUpperBound(requestState, RequestStateComparer.Default);
				if (insertIndex < 0) insertIndex = ~insertIndex;
				requests.Insert(insertIndex, requestState);
			}
		}

		public bool TryPeek(out RequestState requestState)
		{
			if (requests.Count > 0)
			{
				lock (requestQueueLock)
				{
					// Count is rechecked under the lock because another thread may have dequeued
					// since the first check.
					if (requests.Count > 0)
					{
						requestState = requests[requests.Count - 1];
						return true;
					}
				}
			}

			requestState = null;
			return false;
		}

		public bool Dequeue()
		{
			if (requests.Count > 0)
			{
				lock (requestQueueLock)
				{
					if (requests.Count > 0)
					{
						requests.RemoveAt(requests.Count - 1);
						return true;
					}
				}
			}

			return false;
		}
	}
}
