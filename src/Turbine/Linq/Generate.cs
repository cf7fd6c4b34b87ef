/*
 * Static helpers that build sequences: counted sequences of instances and stepped numeric ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Turbine.Linq
{
    public class Generate
    {
        public static IEnumerable<T> Create<T>(int count) where T : new()
        {
            return Create(count, () => Activator.CreateInstance<T>());
        }

        public static IEnumerable<T> Create<T, TImplementation>(int count) where TImplementation : T, new()
        {
            return Create<T>(count, () => Activator.CreateInstance<TImplementation>());
        }

        public static IEnumerable<T> Create<T>(int count, Func<T> factory)
        {
            // Select is deferred, so the factory runs again on every enumeration and each pass
            // yields fresh instances.
            return Enumerable.Range(0, count).Select(i => factory());
        }

        public static IEnumerable<int> Range(int start, int count, int step = 1)
        {
            // count is a span of values, not a number of items: Range(2, 5, 2) sets end to 7 and
            // yields 2, 4, 6.
            for (int i = start, end = start + count; i < end; i += step)
            {
                yield return i;
            }
        }

        public static IEnumerable<uint> Range(uint start, uint count, uint step = 1)
        {
            for (uint i = start, end = start + count; i < end; i += step)
            {
                yield return i;
            }
        }

        /// <summary>
        /// Wraps one value, which may be null, as a one-element sequence.
        /// </summary>
        public static IEnumerable<T> Single<T>(T value)
        {
            return Enumerable.Repeat(value, 1);
        }
    }
}
