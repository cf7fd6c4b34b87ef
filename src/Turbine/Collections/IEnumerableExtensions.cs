/*
 * Extension methods for checking, filtering and converting sequences. IsNullOrEmpty,
 * IsNullOrAllDefault and SafeSequenceEqual accept null sequences. The ToReadOnly* methods first
 * materialise into a List or Dictionary and then hand the result to
 * ReadOnlyCollectionUtils.Create. All four ToHashSet overloads funnel into the one that takes a
 * selector and a comparer, which is the only one that checks its arguments.
 */
namespace Turbine.Collections
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;

	public static class IEnumerableExtensions
	{
		public static bool IsNullOrEmpty<T>(this IEnumerable<T> collection)
		{
			// Any() pulls at most the first element. On a lazy sequence this still starts the
			// enumeration.
			return (collection == null || !collection.Any());
		}

		/// <summary>
		/// An empty sequence also returns true. For example, {0, 0} of int returns true, and {null,
		/// "a"} of string returns false.
		/// </summary>
		public static bool IsNullOrAllDefault<T>(this IEnumerable<T> collection)
		{
			// Elements are compared with Object.Equals against default(T), so value types are
			// boxed and their Equals overrides are honoured.
			return (collection == null || !collection.Where(e => !Object.Equals(e, default(T))).Any());
		}

		public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> enumerable)
			where T : class
		{
			// The filter is deferred: nothing is evaluated until the result is enumerated.
			return enumerable.Where(e => e != null);
		}

		/// <summary>
		/// Overload resolution picks this method when the argument is a single T rather than an
		/// IEnumerable&lt;T&gt;. The item is appended lazily after the source.
		/// </summary>
		public static IEnumerable<T> Concat<T>(this IEnumerable<T> enumerable, T item)
		{
			return enumerable.Concat(Enumerable.Repeat(item, 1));
		}

		public static IList<T> ToReadOnlyList<T>(this IEnumerable<T> enumerable)
		{
			// ToList takes a snapshot, so later changes to a lazy source do not reach the returned
			// list.
			return ReadOnlyCollectionUtils.Create<T>(enumerable.ToList());
		}

		public static IList<T> ToReadOnlyList<T>(this IList<T> list)
		{
			return ReadOnlyCollectionUtils.Create<T>(list);
		}

		public static IDictionary<TKey, TSource> ToReadOnlyDictionary<TSource, TKey>(this IEnumerable<TSource> enumerable, Func<TSource, TKey> keySelector)
		{
			// ToDictionary throws ArgumentException when two elements produce the same key, so
			// duplicates never reach the read-only wrapper.
			return ReadOnlyCollectionUtils.Create<TKey, TSource>(enumerable.ToDictionary(keySelector));
		}

		public static IDictionary<TKey, TSource> ToReadOnlyDictionary<TSource, TKey>(this IEnumerable<TSource> enumerable, Func<TSource, TKey> keySelector, IEqualityComparer<TKey> comparer)
		{
			return ReadOnlyCollectionUtils.Create<TKey, TSource>(enumerable.ToDictionary(keySelector, comparer));
		}

		public static IDictionary<TKey, TValue> ToReadOnlyDictionary<TSource, TKey, TValue>(this IEnumerable<TSource> enumerable, Func<TSource, TKey> keySelector, Func<TSource, TValue> valueSelector)
		{
			return ReadOnlyCollectionUtils.Create<TKey, TValue>(enumerable.ToDictionary(keySelector, valueSelector));
		}

		public static IDictionary<TKey, TValue> ToReadOnlyDictionary<TSource, TKey, TValue>(this IEnumerable<TSource> enumerable, Func<TSource, TKey> keySelector, Func<TSource, TValue> valueSelector, IEqualityComparer<TKey> comparer)
		{
			return ReadOnlyCollectionUtils.Create<TKey, TValue>(enumerable.ToDictionary(keySelector, valueSelector, comparer));
		}

		public static IDictionary<TKey, TTValue> ToReadOnlyDictionary<TKey, TTValue>(this IDictionary<TKey, TTValue> dictionary)
		{
			return ReadOnlyCollectionUtils.Create<TKey, TTValue>(dictionary);
		}

		public static HashSet<TSource> ToHashSet<TSource>(this IEnumerable<TSource> source)
		{
			// This uses the identity selector with a null comparer, which HashSet treats as
			// default equality.
			return source.ToHashSet(item => item, null);
		}

		public static HashSet<TSource> ToHashSet<TSource>(this IEnumerable<TSource> source, IEqualityComparer<TSource> comparer)
		{
			return source.ToHashSet(item => item, comparer);
		}

		public static HashSet<TElement> ToHashSet<TSource, TElement>(this IEnumerable<TSource> source, Func<TSource, TElement> elementSelector)
		{
			return source.ToHashSet(elementSelector, null);
		}

		public static HashSet<TElement> ToHashSet<TSource, TElement>(this IEnumerable<TSource> source, Func<TSource, TElement> elementSelector, IEqualityComparer<TElement> comparer)
		{
			Guard.Argument.IsNotNull(source, "source");
			Guard.Argument.IsNotNull(elementSelector, "elementSelector");

			// Elements that the comparer considers equal collapse into one entry.
			return new HashSet<TElement>(source.Select(elementSelector), comparer);
		}
		
		/// <summary>
		/// Two null sequences count as equal, and a single null is unequal to anything. Otherwise
		/// elements are compared pairwise in order using the default equality.
		/// </summary>
		public static bool SafeSequenceEqual<TSource>(this IEnumerable<TSource> first, IEnumerable<TSource> second)
		{
			var firstNull = first == null;
			var secondNull = second == null;
			
			if (firstNull && secondNull)
				return true;
			if (firstNull != secondNull)
				return false;
			
			return first.SequenceEqual(second);
		}
		
		public static bool SafeSequenceEqual<TSource>(this IEnumerable<TSource> first, IEnumerable<TSource> second, IEqualityComparer<TSource> comparer)
		{
			var firstNull = first == null;
			var secondNull = second == null;
			
			if (firstNull && secondNull)
				return true;
			if (firstNull != secondNull)
				return false;
			
			return first.SequenceEqual(second, comparer);
		}
	}
}
