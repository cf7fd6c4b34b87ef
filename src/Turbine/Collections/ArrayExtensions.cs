using System;

namespace Turbine.Collections
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// Indicates whether the array is valid at the specified indices.
        /// </summary>
        /// <param name="array"> The array to check. </param>
        /// <param name="indices"> The indices to test. </param>
        /// <returns> True if the array is valid at the specified indices, false otherwise. </returns>
        public static bool IsValidIndex(this Array array, int[] indices)
        {
            // A count of indices that differs from the array's rank returns false instead of
            // throwing.
            if (array.Rank != indices.Length)
            {
                return false;
            }

            for (var i = 0; i < array.Rank; ++i)
            {
                var length = array.GetLength(i);
                var index = indices[i];

                // Each index must lie in [0, length) for its dimension. For a 3x4 array, {2, 3} is
                // valid and {3, 0} is not. Indices are compared against 0, not against the
                // dimension's lower bound.
                if (index < 0 || index >= length)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Indicates whether the array is valid at the specified indices.
        /// </summary>
        /// <param name="array"> The array to check. </param>
        /// <param name="indices"> The indices to test. </param>
        /// <returns> True if the array is valid at the specified indices, false otherwise. </returns>
        public static bool IsValidIndex(this Array array, object[] indices)
        {
            if (array.Rank != indices.Length)
            {
                return false;
            }

            var _indices = new int[array.Rank];
            try
            {
                for (var i = 0; i < array.Rank; ++i)
                {
                    // Numeric values and numeric strings are accepted, and null converts to 0. Any
                    // value that fails to convert or overflows Int32 makes the result false.
                    _indices[i] = Convert.ToInt32(indices[i]);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return IsValidIndex(array, _indices);
        }
    }
}
