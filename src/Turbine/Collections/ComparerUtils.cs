using System.Collections.Generic;

namespace Turbine.Collections
{
    public class ComparerUtils<T>
    {
        /// <summary>
        /// Create a comparer on the specified comparison method.
        /// </summary>
        /// <param name="comparison"> The delegate to use to compare elements. </param>
        /// <returns> A comparer created from the specified delegate. </returns>
        public static IComparer<T> Create(System.Comparison<T> comparison)
        {
            Guard.Argument.IsNotNull(comparison, "comparison");

            return new ComparisonComparer<T>(comparison);
        }

        /// <summary>
        /// Reverses the specified comparer.
        /// </summary>
        /// <param name="comparer"> The comparer to reverse. </param>
        /// <returns> A comparer representing the sorting of the specified comparer reversed. </returns>
        public static IComparer<T> Reverse(IComparer<T> comparer)
        { 
            // Delegates to the extension, so reversing twice yields the original comparer.
            return comparer.Reverse();
        }


        /// <summary>
        /// Returns a comparer representing the first ordering command applied to the specified comparer (if any).
        /// </summary>
        /// <param name="current"> The current comparer to be sorted. </param>
        /// <param name="new"> The new comparer representing the additional sorting. </param>
        /// <returns> A comparer representing the sorting of both the current comparer and the new one (on the first ordering command). </returns>
        public static IComparer<T> ApplySorting(IComparer<T> current, IComparer<T> @new)
        {
            var reverse = current as ReverseComparer<T>;
            // Applying the same comparer again flips the direction: A, then A again, gives
            // reverse(A), and a third time gives A back. Any other comparer replaces the current
            // one. The interface comparison is reference equality.
            if ((reverse != null ? reverse.BaseComparer : current) == @new)
            {
                return Reverse(current);
            }

            return @new;
        }
    }
}
