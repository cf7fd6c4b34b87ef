using System.Collections.Generic;

namespace Turbine.Collections
{
    public static class ComparerExtensions
    {
        /// <summary>
        /// Reverses the specified comparer.
        /// </summary>
        /// <typeparam name="T"> The type of elements to compare. </typeparam>
        /// <param name="comparer"> The comparer to reverse. </param>
        /// <returns> A comparer reversing the specified comparer or the original comparer if it is already reversed. </returns>
        public static IComparer<T> Reverse<T>(this IComparer<T> comparer)
        {
            // Reversing a reversed comparer unwraps it instead of nesting it, so two reversals
            // return the original instance.
            var reverse = comparer as ReverseComparer<T>;
            if (null != reverse)
            {
                return reverse.BaseComparer;
            }

            return new ReverseComparer<T>(comparer);
        }
    }
}
