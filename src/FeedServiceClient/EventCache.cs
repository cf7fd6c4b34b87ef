using System;
using System.Collections;
using System.Collections.Generic;

namespace FeedServiceClient
{
	/// <summary>
	/// A bounded queue for storing FeedEventData objects.
	/// </summary>
	public class EventCache : IEnumerable<FeedEventData>
	{
		/// <summary>
		/// The queue is made with an initial capacity equal to Capacity, so it does not grow while
		/// filling.
		/// </summary>
		private readonly Queue<FeedEventData> queue;

		/// <summary>
		/// The maximum number of items that can be added to this cache.
		/// </summary>
		public int Capacity { get; private set; }

		/// <summary>
		/// Initializes a new instance of EventCache with the given capacity.
		/// </summary>
		/// <param name="capacity">Capacity.</param>
		public EventCache(int capacity)
		{
			// A capacity of zero is allowed and makes Add do nothing.
			if (capacity < 0)
			{
				throw new ArgumentOutOfRangeException("capacity");
			}

			Capacity = capacity;
			queue = new Queue<FeedEventData>(Capacity);
		}

		/// <summary>
		/// Add the specified event data to the queue. If the cache is already at capacity,
		/// then an item equal in number to those being added is removed. The removal policy
		/// is first-in, first-out.
		/// </summary>
		/// <param name="eventData">Event data.</param>
		public void Add(FeedEventData eventData)
		{
			// Without this check a zero capacity would dequeue from an empty queue and throw.
			if (Capacity <= 0)
			{
				return;
			}

			// At most one item is removed, since each Add inserts one; with capacity 3 and items
			// A, B, C, adding D leaves B, C, D.
			if (queue.Count == Capacity)
			{
				queue.Dequeue();
			}

			queue.Enqueue(eventData);
		}

		/// <summary>
		/// Clear the cache of all items.
		/// </summary>
		public void Clear()
		{
			queue.Clear();
		}

		public IEnumerator<FeedEventData> GetEnumerator()
		{
			// Enumeration goes oldest to newest. Changing the cache during enumeration makes the
			// Queue enumerator throw.
			return queue.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
