/*
 * Extension methods that find the zero-based position of an element in any sequence. They return
 * either the first or the last item that matches a predicate or is equal under a comparer, and -1
 * when nothing matches.
 */
using System;
using System.Collections.Generic;

namespace Turbine.Linq
{
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Counts items as it enumerates and stops at the first match, so only a prefix of the
        /// sequence is read; for a, b, a with a predicate matching a it returns 0.
        /// </summary>
        public static int IndexOf<TSource>(this IEnumerable<TSource> enumerable, Func<TSource, bool> predicate)
        {
            Guard.Argument.IsNotNull(enumerable, nameof(enumerable));
            Guard.Argument.IsNotNull(predicate, nameof(predicate));
            var index = 0;
            foreach (var item in enumerable)
            {
                if (predicate(item))
                {
                    return index;
                }
                ++index;
            }
            return -1;
        }

        public static int IndexOf<TSource>(this IEnumerable<TSource> enumerable, TSource value)
        {
            // Uses the type's default equality, so value may be null and then matches null items.
            return IndexOf(enumerable, value, EqualityComparer<TSource>.Default);
        }

        public static int IndexOf<TSource>(this IEnumerable<TSource> enumerable, TSource value, IEqualityComparer<TSource> comparer)
        {
            // Only the sequence and comparer are checked; value is passed to the comparer as is.
            Guard.Argument.IsNotNull(enumerable, nameof(enumerable));
            Guard.Argument.IsNotNull(comparer, nameof(comparer));
            var index = 0;
            foreach (var item in enumerable)
            {
                if (comparer.Equals(item, value))
                {
                    return index;
                }
                ++index;
            }
            return -1;
        }

        /// <summary>
        /// Always enumerates the whole sequence, overwriting lastIndex on each match; for a, b, a
        /// matching a it returns 2, and an empty sequence leaves it at -1.
        /// </summary>
        public static int LastIndexOf<TSource>(this IEnumerable<TSource> enumerable, Func<TSource, bool> predicate)
        {
            Guard.Argument.IsNotNull(enumerable, nameof(enumerable));
            Guard.Argument.IsNotNull(predicate, nameof(predicate));
            var index = 0;
            var lastIndex = -1;
            foreach (var item in enumerable)
            {
                if (predicate(item))
                {
                    lastIndex = index;
                }
                ++index;
            }
            return lastIndex;
        }

        public static int LastIndexOf<TSource>(this IEnumerable<TSource> enumerable, TSource value)
        {
            return LastIndexOf(enumerable, value, EqualityComparer<TSource>.Default);
        }

        /// <summary>
        /// Makes the same full pass as the predicate overload, testing each item against value with
        /// comparer.Equals.
        /// </summary>
        public static int LastIndexOf<TSource>(this IEnumerable<TSource> enumerable, TSource value, IEqualityComparer<TSource> comparer)
        {
            Guard.Argument.IsNotNull(enumerable, nameof(enumerable));
            Guard.Argument.IsNotNull(comparer, nameof(comparer));
            var index = 0;
            var lastIndex = -1;
            foreach (var item in enumerable)
            {
                if (comparer.Equals(item, value))
                {
                    lastIndex = index;
                }
                ++index;
            }
            return lastIndex;
        }
    }
}
