using System;
using System.Linq;
using System.Reflection;
using Turbine.Collections;

namespace Turbine.Reflection
{
    /// <summary>
    /// Provides a lightweight element accessor for simple arrays using a singleton method.
    /// </summary>
    public class ArrayElementAccessor : ElementAccessor
    {
        /// <summary>
        /// A static instance of a <see cref="ArrayElementAccessor"/>.
        /// </summary>
        public static readonly IElementAccessor Instance = new ArrayElementAccessor();

        /// <summary>
        /// Each index is converted with Convert.ToInt32. A null index becomes 0, a value outside
        /// int range throws OverflowException, and a null indices array throws.
        /// </summary>
        private int[] GetIntIndices(object[] indices)
        {
            return indices.Select(index => Convert.ToInt32(index)).ToArray();
        }

        /// <summary>
        /// Determines whether this instance can get the specified value from an instance.
        /// </summary>
        /// <param name="source">The instance from which to get the element.</param>
        /// <param name="indices">The indices of the requested element.</param>
        /// <returns>
        ///   <c>true</c> if this instance can get value the specified source and indices; otherwise, <c>false</c>.
        /// </returns>
        public override bool CanGetValue(object source, object[] indices)
        {
            // Any Array of any rank is accepted; non-arrays are declined with false.
            var array = source as Array;

            if (array == null)
            {
                return false;
            }

            return array.IsValidIndex(GetIntIndices(indices));
        }

        /// <summary>
        /// Determines whether this instance can set the specified value from an instance.
        /// </summary>
        /// <param name="source">The instance for which to set the element.</param>
        /// <param name="indices">The indices of the element to set.</param>
        /// <returns>
        ///   <c>true</c> if this instance can set the value; otherwise, <c>false</c>.
        /// </returns>
        public override bool CanSetValue(object source, object[] indices)
        {
            var array = source as Array;

            if (array == null)
            {
                return false;
            }

            // Same check as CanGetValue, so rank and bounds decide both.
            return array.IsValidIndex(GetIntIndices(indices));
        }

        /// <summary>
        /// Gets the type of element the value of which is to be gotten.
        /// </summary>
        /// <param name="source">The instance on which the element is to ge gotten.</param>
        /// <param name="indices">The index or key of the element the value of which is to be gotten.</param>
        /// <returns>
        /// The type of element the value of which is to be gotten.
        /// </returns>
        public override Type GetElementType(object source, object[] indices)
        {
            if (source == null)
            {
                return null;
            }

            // Indices are ignored because every element of an array shares one type. A non-array
            // source gives null.
            return source.GetType().GetTypeInfo().GetElementType();
        }

        /// <summary>
        /// Gets the element value.
        /// </summary>
        /// <param name="source">The instance.</param>
        /// <param name="indices">The index or key.</param>
        /// <returns>
        /// The value of the element, or <c>Value.Undefined</c> when the indices are not valid.
        /// </returns>
        public override object GetValue(object source, object[] indices)
        {
            // A non-array source leaves array null, so callers are expected to check CanGetValue
            // first.
            var array = source as Array;
            var intIndices = GetIntIndices(indices);
            if (!array.IsValidIndex(intIndices))
            {
                return Value.Undefined;
            }

            return array.GetValue(intIndices);
        }

        /// <summary>
        /// Sets the element value.
        /// </summary>
        /// <param name="source">The instance.</param>
        /// <param name="indices">The index or key.</param>
        /// <param name="value">The value.</param>
        public override void SetValue(object source, object[] indices, object value)
        {
            var array = source as Array;
            var intIndices = GetIntIndices(indices);

            // No bounds check here: invalid indices, or a value that does not fit the element
            // type, make Array.SetValue throw.
            array.SetValue(value, intIndices);
        }
    }
}
