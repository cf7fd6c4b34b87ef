using System;
using System.Collections;
using System.Collections.Generic;

namespace Turbine.Collections
{
	/// <summary>
	/// Provides a Queue collection which automatically trims its elements as items are added (sliding).
	/// </summary>
	/// <typeparam name="T">Specifies the type of elements in the queue.</typeparam>
	public class SlidingQueue<T> : ICollection, IEnumerable<T>
	{
		Queue<T> baseQueue;

		int? maxCount;
		/// <summary>
		/// Gets or sets the maximum number of elements which the queue can hold before trimming.
		/// </summary>
		public int? MaxCount
		{
			get { return maxCount; }
			set
			{
				maxCount = value;
				// Setting the limit trims at once: lowering it from 10 to 3 on a full queue drops
				// the 7 oldest items. Setting null stops trimming but keeps the current items.
				TrimQueue();
			}
		}

		/// <summary>
		/// Determines if the queue is full.
		/// </summary>
		public bool IsFull
		{
			get
			{
				if (MaxCount.HasValue)
					return Count >= MaxCount.Value;

				return false;
			}
		}

		/// <summary>
		/// Initializes a new instance of <see cref="SlidingQueue"/> with no <see cref="MaxCount"/>.
		/// </summary>
		public SlidingQueue()
		{
			baseQueue = new Queue<T>();
		}

		/// <summary>
		/// Initializes a new instance of <see cref="SlidingQueue"/> with the specified maximum element count.
		/// </summary>
		public SlidingQueue(int maxCount)
		{
			baseQueue = new Queue<T>();
			MaxCount = maxCount;
		}

		/// <summary>
		/// Dequeues extraneous items until the <see cref="SlidingQueue.Count"/> is equal to <see cref="SlidingQueue.MaxCount"/>.
		/// </summary>
		void TrimQueue()
		{
			if (!MaxCount.HasValue) return;

			// A negative limit is treated as zero, so the queue empties and stays empty after
			// every Enqueue.
			int maxCount = Math.Max(MaxCount.Value, 0);

			// Items leave from the front, so the oldest go first.
			while (Count > maxCount)
				Dequeue();
		}


		/// <summary>
		/// Removes all objects from the <see cref="SlidingQueue"/>.
		/// </summary>
		public void Clear()
		{
			baseQueue.Clear();
		}

		/// <summary>
		/// Determines whether an element is in the <see cref="SlidingQueue"/>.
		/// </summary>
		/// <param name="item">The object to locate in the <see cref="SlidingQueue"/>. The value can be null for reference types.</param>
		/// <returns>True if the queue contains the specified item.</returns>
		public bool Contains(T item)
		{
			return baseQueue.Contains(item);
		}

		/// <summary>
		/// Removes and returns the object at the beginning of the <see cref="SlidingQueue"/>.
		/// </summary>
		/// <returns>The object that is removed from the beginning of the <see cref="SlidingQueue"/>.</returns>
		public T Dequeue()
		{
			return baseQueue.Dequeue();
		}

		/// <summary>
		/// Adds an object to the end of the <see cref="SlidingQueue"/>.
		/// </summary>
		/// <param name="item">The object to add to the <see cref="SlidingQueue"/>. The value can be null for reference types.</param>
		public void Enqueue(T item)
		{
			baseQueue.Enqueue(item);
			// The item is added before trimming. With MaxCount 3 holding a, b, c, enqueuing d
			// leaves b, c, d.
			TrimQueue();
		}

		/// <summary>
		/// Returns the object at the beginning of the <see cref="SlidingQueue"/> without removing it.
		/// </summary>
		/// <returns>The object at the beginning of the <see cref="SlidingQueue"/>.</returns>
		public T Peek()
		{
			return baseQueue.Peek();
		}

		/// <summary>
		/// Gets the number of elements contained in the <see cref="SlidingQueue"/>.
		/// </summary>
		public int Count
		{
			get { return baseQueue.Count; }
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		object syncRoot = new Object();
		public object SyncRoot
		{
			get { return syncRoot; }
		}

		public void CopyTo(Array array, int index)
		{
			// Items are written in dequeue order, the oldest at index.
			foreach (T item in this)
				array.SetValue(item, index++);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return baseQueue.GetEnumerator();
		}

		public IEnumerator<T> GetEnumerator()
		{
			return baseQueue.GetEnumerator();
		}
	}
}
