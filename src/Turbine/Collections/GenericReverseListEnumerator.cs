/*
 * Walks an IList backwards by keeping an index that starts one past the last element and counts
 * down. Current throws unless MoveNext has just returned true.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Turbine.Collections
{
	/// <summary>
	/// Enumerates a list from its last element to its first.
	/// </summary>
	public class GenericReverseListEnumerator<T> : IEnumerator<T>
	{
		private readonly IList<T> list;
		private int index;

		public GenericReverseListEnumerator(IList<T> list)
		{
			Guard.Argument.IsNotNull(list, nameof(list));

			this.list = list;
			Reset();
		}

		public T Current
		{
			get
			{
				if (index < 0 || index >= list.Count)
				{
					throw new InvalidOperationException("The enumerator is not positioned on an element.");
				}

				return list[index];
			}
		}

		object IEnumerator.Current => Current;

		public bool MoveNext()
		{
			// Example: for a list of 3, index starts at 3 and MoveNext yields 2, 1, 0; the fourth
			// call sets -1, and every later call returns false.
			if (index > 0)
			{
				index--;
				return true;
			}

			index = -1;
			return false;
		}

		public void Reset()
		{
			index = list.Count;
		}

		public void Dispose()
		{
		}
	}
}
