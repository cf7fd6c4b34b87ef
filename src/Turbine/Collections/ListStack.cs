/*
 * A stack backed by a List<T>: Push appends to the end and Pop removes from it, so the top is the
 * last list element. The indexer, IndexOf and CopyTo all use the backing list's positions, where 0
 * is the first item pushed. Enumeration is handed to GenericReverseListEnumerator over the same
 * list.
 */
namespace Turbine.Collections
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	public class ListStack<T> : IEnumerable<T>
	{
		public ListStack()
		{
			this.stack = new List<T>();
		}

		public ListStack(int capacity)
		{
			this.stack = new List<T>(capacity);
		}

		/// <summary>
		/// The items are copied in source order, so the last item becomes the top.
		/// </summary>
		public ListStack(IEnumerable<T> items)
		{
			this.stack = new List<T>(items);
		}

		public T this[int index]
		{
			get
			{
				return this.stack[index];
			}
		}

		public int IndexOf(T item)
		{
			return this.stack.IndexOf(item);
		}

		public int Count { get { return this.stack.Count; } }
		public bool IsReadOnly { get { return false; } }

		public void Clear()
		{
			this.stack.Clear();
		}

		public bool Contains(T item)
		{
			return this.stack.Contains(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			this.stack.CopyTo(array, arrayIndex);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return new GenericReverseListEnumerator<T>(this.stack);
		}

		/// <summary>
		/// Guard.State rejects an empty stack before the top slot is read.
		/// </summary>
		public T Peek()
		{
			Guard.State.IsTrue(this.Count > 0, "Count");
			
			return this.stack[this.Count - 1];
		}

		public T Pop()
		{
			// Unlike Peek, this has no guard. On an empty stack the index is -1, and List<T>'s
			// indexer throws.
			var index = this.Count - 1;
			var item = this.stack[index];
			
			this.stack.RemoveAt(index);
			
			return item;
		}

		public void Push(T item)
		{
			this.stack.Add(item);
		}

		public T[] ToArray()
		{
			return this.stack.ToArray();
		}

		public void TrimExcess()
		{
			this.stack.TrimExcess();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		List<T> stack;
	}
}
