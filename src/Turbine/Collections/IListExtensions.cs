/*
 * Search and mutation helpers for IList<T> that do not require List<T>. BinarySearch returns a
 * match index, or the bitwise complement of the insertion point when nothing matches.
 * GetLowerBound and GetUpperBound build on BinarySearch and then walk across runs of equal
 * elements. InsertOrdered* uses those bounds to keep a sorted list sorted. When the list is really
 * a List<T>, InsertRange, RemoveRange and the non-keyed BinarySearch delegate to its native
 * methods; every other list type goes through Insert, RemoveAt and the indexer. All searches
 * require the searched range to be sorted by the same comparer or key.
 */
namespace Turbine.Collections
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public static class IListExtensions
	{
		public static int BinarySearch<TSource>(this IList<TSource> list,
		                                        TSource item)
		{
			return list.BinarySearch(0, list.Count, item, null);
		}

		public static int BinarySearch<TSource, TKey>(this IList<TSource> list,
		                                              TKey item,
		                                              Func<TSource, TKey> keySelector)
		{
			return list.BinarySearch(0, list.Count, item, keySelector, null);
		}

		public static int BinarySearch<TSource>(this IList<TSource> list,
		                                        TSource item,
		                                        IComparer<TSource> comparer)
		{
			return list.BinarySearch(0, list.Count, item, comparer);
		}

		public static int BinarySearch<TSource, TKey>(this IList<TSource> list,
		                                              TKey item,
		                                              Func<TSource, TKey> keySelector,
		                                              IComparer<TKey> comparer)
		{
			return list.BinarySearch(0, list.Count, item, keySelector, comparer);
		}

		/// <summary>
		/// The guards check index and count against the list bounds before either search path runs.
		/// A null comparer means Comparer&lt;TSource&gt;.Default.
		/// </summary>
		public static int BinarySearch<TSource>(this IList<TSource> list,
		                                        int index, int count,
		                                        TSource item,
		                                        IComparer<TSource> comparer)
		{
			Guard.Argument.IsGreaterThanOrEqualToZero(index, "index");
			Guard.Argument.IsGreaterThanOrEqualToZero(count, "count");
			Guard.Argument.IsInRange(count, 0, list.Count - index, "count");
			
			var fast = list as List<TSource>;
			
			// This return sits outside the try, so on the List<T> fast path a comparer exception
			// is not wrapped by this method's catch.
			if (fast != null)
				return fast.BinarySearch(index, count, item, comparer);
			
			try
			{
				// Any exception from the comparer during the manual search is rethrown as
				// InvalidOperationException, with the original as its inner exception.
				return list.InternalBinarySearch(index, count, item, comparer ?? Comparer<TSource>.Default);
			}
			catch (Exception ex)
			{
				throw new InvalidOperationException("IComparer failed.", ex);
			}
		}

		/// <summary>
		/// Works on the inclusive range [index, index+count-1]. If there are duplicates, any one of
		/// the equal positions may be returned.
		/// </summary>
		static int InternalBinarySearch<TSource>(this IList<TSource> list,
		                                         int index, int count,
		                                         TSource item,
		                                         IComparer<TSource> comparer)
		{
			int low = index;
			int high = index + count - 1;

			while ( low <= high )
			{
				// Computing low + half the span avoids the overflow that low + high could cause on
				// very large indices.
				var i = low + ((high - low) >> 1);
				
				var result = comparer.Compare(list[ i ], item);
				
				if ( result == 0 )
					return i;
				
				if ( result < 0 )
					low = i + 1;
				else
					high = i - 1;
			}
			
			// Complementing the insertion point makes it negative. For example, searching 2.5 in
			// [1,2,3] ends with low=2 and returns -3, and ~(-3) gives back 2.
			return ~low;
		}
		
		/// <summary>
		/// The keyed variant has no List&lt;T&gt; fast path. The list must be sorted by
		/// keySelector's result under the given comparer.
		/// </summary>
		public static int BinarySearch<TSource, TKey>(this IList<TSource> list,
		                                              int index, int count,
		                                              TKey item,
		                                              Func<TSource, TKey> keySelector,
		                                              IComparer<TKey> comparer)
		{
			Guard.Argument.IsGreaterThanOrEqualToZero(index, "index");
			Guard.Argument.IsGreaterThanOrEqualToZero(count, "count");
			Guard.Argument.IsInRange(count, 0, list.Count - index, "count");
			
			try
			{
				return list.InternalBinarySearch(index, count, item, keySelector, comparer ?? Comparer<TKey>.Default);
			}
			catch (Exception ex)
			{
				throw new InvalidOperationException("IComparer failed.", ex);
			}
		}

		static int InternalBinarySearch<TSource, TKey>(this IList<TSource> list,
		                                               int index, int count,
		                                               TKey item,
		                                               Func<TSource, TKey> keySelector,
		                                               IComparer<TKey> comparer)
		{
			int low = index;
			int high = index + count - 1;

			while ( low <= high )
			{
				var i = low + ((high - low) >> 1);
			
				// keySelector runs once for each probed element, which is O(log count) calls.
				var result = comparer.Compare(keySelector(list[ i ]), item);
				
				if ( result == 0 )
					return i;
				
				if ( result < 0 )
					low = i + 1;
				else
					high = i - 1;
			}
			
			return ~low;
		}

		public static bool IsValidIndex<T>(this IList<T> list, int index)
		{
			return (index >= 0 && index < list.Count);
		}

		public static T GetOrDefault<T>(this IList<T> list, int index)
		{
			// An out-of-range index, including a negative one, returns default(T) instead of
			// throwing.
			return !list.IsValidIndex(index) ? default(T) : list[index];
		}

		public static T GetOrDefault<T>(this IList<T> list, int index, T defaultValue)
		{
			return !list.IsValidIndex(index) ? defaultValue : list[index];
		}
		
		/// <summary>
		/// Non-List&lt;T&gt; lists get one Insert per item at index+i, which keeps the items in
		/// their source order after the insertion point.
		/// </summary>
		public static void InsertRange<T>(this IList<T> list, int index, IEnumerable<T> items)
		{
			var fast = list as List<T>;
			
			if (fast != null)
			{
				fast.InsertRange(index, items);
				
				return;
			}
			
			int i = 0;
			foreach (var item in items)
			{
				list.Insert(index + i, item);
				
				i++;
			}
		}

		/// <summary>
		/// Equal items are placed before any existing equal run.
		/// </summary>
		public static void InsertOrdered<T>(this IList<T> list, T item)
		{
			InsertOrderedLeading(list, item);
		}

		public static void InsertOrdered<T>(this IList<T> list, T item, IComparer<T> comparer)
		{
			InsertOrderedLeading(list, item, comparer);
		}

		public static void InsertOrderedLeading<T>(this IList<T> list, T item)
		{
			list.InsertOrderedLeading(item, Comparer<T>.Default);
		}

		/// <summary>
		/// A negative bound is complemented to the insertion point. A non-negative bound is the
		/// first equal element, so the new item goes before all of its equals.
		/// </summary>
		public static void InsertOrderedLeading<T>(this IList<T> list, T item, IComparer<T> comparer)
		{
			var index = list.GetLowerBound(item, comparer);
			if (index < 0) index = ~index;
			list.Insert(index, item);
		}

		public static void InsertOrderedTrailing<T>(this IList<T> list, T item)
		{
			list.InsertOrderedTrailing(item, Comparer<T>.Default);
		}

		/// <summary>
		/// GetUpperBound returns one past the last equal element, so the new item lands after all
		/// of its equals. For [1,2,2,2,3], inserting 2 goes at index 4.
		/// </summary>
		public static void InsertOrderedTrailing<T>(this IList<T> list, T item, IComparer<T> comparer)
		{
			var index = list.GetUpperBound(item, comparer);
			if (index < 0) index = ~index;
			list.Insert(index, item);
		}

		public static void RemoveRange<T>(this IList<T> list, int index, int count)
		{
			var fast = list as List<T>;
			
			if (fast != null)
			{
				fast.RemoveRange(index, count);
				
				return;
			}
			
			// Shifts the tail left by count, then trims count slots from the end. For example,
			// [a,b,c,d,e] with index 1 and count 2 becomes [a,d,e,d,e] and then [a,d,e].
			for (int i = index; i + count < list.Count; ++i)
			{
				list[i] = list[i + count];
			}
			
			var currentCount = list.Count;
			while (count-- > 0)
			{
				// Removal starts from the last slot, so each RemoveAt targets the current end and
				// no earlier element moves.
				list.RemoveAt(--currentCount);
			}
		}

		public static void RemoveUnordered<T>(this IList<T> list, int index)
		{
			list.RemoveUnordered(index, 1);
		}

		/// <summary>
		/// Trades element order for fewer shifts: holes are filled with elements taken from the end
		/// of the list.
		/// </summary>
		public static void RemoveUnordered<T>(this IList<T> list, int index, int count)
		{
			// When the removed range reaches the end of the list, a plain RemoveRange removes it
			// without any reordering.
			if (index + count >= list.Count)
			{
				list.RemoveRange(index, count);
				return;
			}

			int last = list.Count - 1;
			int end = index + count;
			// Each step moves the last element into the hole and drops the last slot, until every
			// hole is filled or no element beyond the removed range is left to move.
			while (index < end && last >= end)
			{
				list[index] = list[last];
				list.RemoveAt(last);
				index++;
				last--;
			}

			// This runs when fewer elements follow the range than it holds. The rest of the range
			// is then trimmed from the end. For example, [a,b,c,d,e] with index 0 and count 4
			// first becomes [e,b,c,d] and then [e].
			while (index < end && last >= index)
			{
				list.RemoveAt(last--);
			}
		}

		public static IList<T> ToReadOnly<T>(this IList<T> list)
		{
			return ReadOnlyCollectionUtils.Create<T>(list);
		}

		public static INotifyList<T> ToNotifyList<T>(this IList<T> list)
		{
			// A list that already implements INotifyList<T> is returned as is. Otherwise a new
			// NotifyList is built from it.
			return (list as INotifyList<T>) ?? new NotifyList<T>(list);
		}

		public static int GetLowerBound<TSource>(this IList<TSource> list,
		                                         TSource item)
		{
			return list.GetLowerBound(0, list.Count, item, null);
		}

		public static int GetLowerBound<TSource, TKey>(this IList<TSource> list,
		                                               TKey item,
		                                               Func<TSource, TKey> keySelector)
		{
			return list.GetLowerBound(0, list.Count, item, keySelector, null);
		}

		public static int GetLowerBound<TSource>(this IList<TSource> list,
		                                         TSource item,
		                                         IComparer<TSource> comparer)
		{
			return list.GetLowerBound(0, list.Count, item, comparer);
		}

		public static int GetLowerBound<TSource, TKey>(this IList<TSource> list,
		                                               TKey item,
		                                               Func<TSource, TKey> keySelector,
		                                               IComparer<TKey> comparer)
		{
			return list.GetLowerBound(0, list.Count, item, keySelector, comparer);
		}

		/// <summary>
		/// Returns the index of the first element equal to item within the range. If there is no
		/// match, it returns BinarySearch's negative complement unchanged.
		/// </summary>
		public static int GetLowerBound<TSource>(this IList<TSource> list,
		                                         int index, int count,
		                                         TSource item,
		                                         IComparer<TSource> comparer)
		{
			Guard.Argument.IsGreaterThanOrEqualToZero(index, "index");
			Guard.Argument.IsGreaterThanOrEqualToZero(count, "count");
			Guard.Argument.IsInRange(count, 0, list.Count - index, "count");
			
			var match = list.BinarySearch(index, count, item, comparer);
		
			if (match < 0)
				return match;
			
			try
			{
				// BinarySearch may land anywhere inside a run of equals, so this loop walks left
				// without passing index. For [1,2,2,2,3] and item 2, the search hits 2 and the
				// walk stops at 1.
				for(comparer = comparer ?? Comparer<TSource>.Default; match > index && comparer.Compare(list[match - 1], item) == 0; match--)
					;
				
				return match;
			}
			catch ( Exception ex )
			{
				throw new InvalidOperationException("IComparer failed.", ex);
			}
		}

		public static int GetLowerBound<TSource, TKey>(this IList<TSource> list,
		                                               int index, int count,
		                                               TKey item,
		                                               Func<TSource, TKey> keySelector,
		                                               IComparer<TKey> comparer)
		{
			Guard.Argument.IsGreaterThanOrEqualToZero(index, "index");
			Guard.Argument.IsGreaterThanOrEqualToZero(count, "count");
			Guard.Argument.IsInRange(count, 0, list.Count - index, "count");
			
			var match = list.BinarySearch(index, count, item, keySelector, comparer);
		
			if (match < 0)
				return match;
			
			try
			{
				for(comparer = comparer ?? Comparer<TKey>.Default; match > index && comparer.Compare(keySelector(list[match - 1]), item) == 0; match--)
					;
				
				return match;
			}
			catch ( Exception ex )
			{
				throw new InvalidOperationException("IComparer failed.", ex);
			}
		}

		public static int GetUpperBound<TSource>(this IList<TSource> list,
		                                         TSource item)
		{
			return list.GetUpperBound(0, list.Count, item, null);
		}

		public static int GetUpperBound<TSource, TKey>(this IList<TSource> list,
		                                               TKey item,
		                                               Func<TSource, TKey> keySelector)
		{
			return list.GetUpperBound(0, list.Count, item, keySelector, null);
		}

		public static int GetUpperBound<TSource>(this IList<TSource> list,
		                                         TSource item,
		                                         IComparer<TSource> comparer)
		{
			return list.GetUpperBound(0, list.Count, item, comparer);
		}

		public static int GetUpperBound<TSource, TKey>(this IList<TSource> list,
		                                               TKey item,
		                                               Func<TSource, TKey> keySelector,
		                                               IComparer<TKey> comparer)
		{
			return list.GetUpperBound(0, list.Count, item, keySelector, comparer);
		}

		/// <summary>
		/// Returns one past the last element equal to item, never beyond index+count. If there is
		/// no match, it returns the negative complement unchanged.
		/// </summary>
		public static int GetUpperBound<TSource>(this IList<TSource> list,
		                                         int index, int count,
		                                         TSource item,
		                                         IComparer<TSource> comparer)
		{
			Guard.Argument.IsGreaterThanOrEqualToZero(index, "index");
			Guard.Argument.IsGreaterThanOrEqualToZero(count, "count");
			Guard.Argument.IsInRange(count, 0, list.Count - index, "count");
			
			var match = list.BinarySearch(index, count, item, comparer);
		
			if (match < 0)
				return match;
			
			try
			{
				// The pre-increment tests the next slot first. For [1,2,2,2,3] and item 2, the
				// search hits 2 and the loop stops at 4, where 3 differs.
				for(comparer = comparer ?? Comparer<TSource>.Default; ++match < index + count && comparer.Compare(list[match], item) == 0; )
					;
				
				return match;
			}
			catch ( Exception ex )
			{
				throw new InvalidOperationException("IComparer failed.", ex);
			}
		}

		public static int GetUpperBound<TSource, TKey>(this IList<TSource> list,
		                                               int index, int count,
		                                               TKey item,
		                                               Func<TSource, TKey> keySelector,
		                                               IComparer<TKey> comparer)
		{
			Guard.Argument.IsGreaterThanOrEqualToZero(index, "index");
			Guard.Argument.IsGreaterThanOrEqualToZero(count, "count");
			Guard.Argument.IsInRange(count, 0, list.Count - index, "count");
			
			var match = list.BinarySearch(index, count, item, keySelector, comparer);
		
			if (match < 0)
				return match;
			
			try
			{
				for(comparer = comparer ?? Comparer<TKey>.Default; ++match < index + count && comparer.Compare(keySelector(list[match]), item) == 0; )
					;
				
				return match;
			}
			catch ( Exception ex )
			{
				throw new InvalidOperationException("IComparer failed.", ex);
			}
		}
	}
}
