using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System;
using Turbine.ComponentModel;

namespace Turbine.Reflection
{
    /// <summary>
    ///     A base implementation for <see cref="IElementAccessor" />.
    /// </summary>
    public abstract class ElementAccessor : IElementAccessor
    {
        /// <summary>
        ///     An <see cref="IElementAccessor" /> that does nothing.
        /// </summary>
        public static readonly IElementAccessor Noop = new NoopElementAccessor();

        /// <summary>
        ///     An <see cref="IElementAccessor" /> that always throws.
        /// </summary>
        public static readonly IElementAccessor Invalid = new InvalidElementAccessor();

        /// <summary>
        ///     Returns a boolean indicating if an element can be reached.
        /// </summary>
        /// <param name="source">
        ///     The source target.
        /// </param>
        /// <param name="indices">
        ///     The indices of the element.
        /// </param>
        /// <returns>
        ///     True if the <see cref="IElementAccessor" /> is able to get the value of the element with the provided indices; otherwise, false.
        /// </returns>
        public abstract bool CanGetValue(object source, object[] indices);

        /// <summary>
        ///     Returns a boolean indicating if an element can be set.
        /// </summary>
        /// <param name="source">
        ///     The source target.
        /// </param>
        /// <param name="indices">
        ///     The indices of the element.
        /// </param>
        /// <returns>
        ///     True if the <see cref="IElementAccessor" /> is able to set the value of the element with the provided indices; otherwise, false.
        /// </returns>
        public abstract bool CanSetValue(object source, object[] indices);

        /// <summary>
        ///     Gets an element type.
        /// </summary>
        /// <param name="source">
        ///     The source target.
        /// </param>
        /// <param name="indices">
        ///     The indices of the element.
        /// </param>
        /// <returns>
        ///     A <see cref="Type" />. <see langword="null" />
        ///     if the source cannot be accessed with the specified index or indices.
        /// </returns>
        public abstract Type GetElementType(object source, object[] indices);

        /// <summary>
        ///     Gets an element value.
        /// </summary>
        /// <param name="source">
        ///     The source target.
        /// </param>
        /// <param name="indices">
        ///     The indices of the element.
        /// </param>
        /// <returns>
        ///     An element value.
        /// </returns>
        public abstract object GetValue(object source, object[] indices);

        /// <summary>
        ///     Sets an element value.
        /// </summary>
        /// <param name="source">
        ///     The source target.
        /// </param>
        /// <param name="indices">
        ///     The indices of the element.
        /// </param>
        /// <param name="value">
        ///     The value to set.
        /// </param>
        public abstract void SetValue(object source, object[] indices, object value);

        /// <summary>
        ///     Gets the attributes bound to an element.
        /// </summary>
        /// <param name="source">
        ///     The source target.
        /// </param>
        /// <returns>
        ///     The attributes bound to the property, or an empty list if no attributes are found.
        /// </returns>
        public virtual IEnumerable<Attribute> GetAttributes(object source)
        {
            // Subclasses that bind to members with attributes override this; the base reports
            // none, so callers never receive null.
            return Enumerable.Empty<Attribute>();
        }

        /// <summary>
        /// Only collections that raise INotifyCollectionChanged can signal element changes; any
        /// other source, or a call without indices, gets a token that never fires.
        /// </summary>
        public IChangeToken CreateChangeToken(object source, object[] indices)
        {
            INotifyCollectionChanged notifyCollectionChanged = source as INotifyCollectionChanged;

            if (notifyCollectionChanged == null || indices == null || indices.Length != 1 || !(indices[0] is int))
            {
                return ChangeToken.Never;
            }

            // Only a single int index reaches here, so multi-index or string-keyed lookups get a
            // token that never fires instead of watching the wrong slot.
            int index = indices.OfType<int>().Single();
            // The token watches one integer position, for example index 3 of an observable list,
            // rather than the whole collection.
            return new NotifyCollectionChangedToken(notifyCollectionChanged, index);
        }

        /// <summary>
        ///     An <see cref="IElementAccessor" /> that does nothing.
        /// </summary>
        private class NoopElementAccessor : IElementAccessor
        {
            /// <summary>
            ///     Gets the attributes bound to an element.
            /// </summary>
            /// <param name="source">
            ///     The source target.
            /// </param>
            /// <returns>
            ///     The attributes bound to the property, or an empty list if no attributes are found.
            /// </returns>
            public IEnumerable<Attribute> GetAttributes(object source)
            {
                // Returns an empty sequence so callers can enumerate without a null check.
                return Enumerable.Empty<Attribute>();
            }

            /// <summary>
            ///     Returns a boolean indicating that no element can be reached.
            /// </summary>
            /// <param name="source">
            ///     The source target.
            /// </param>
            /// <param name="indices">
            ///     The indices of the element.
            /// </param>
            /// <returns>
            ///     True if the <see cref="IElementAccessor" /> is able to get the value of the element with the provided indices; otherwise, false.
            /// </returns>
            public bool CanGetValue(object source, object[] indices)
            {
                // Reporting false lets callers skip GetValue, which would hand back
                // Value.Undefined rather than a real element.
                return false;
            }

            /// <summary>
            ///     Returns a boolean indicating that no element value can be set.
            /// </summary>
            /// <param name="source">
            ///     The source target.
            /// </param>
            /// <param name="indices">
            ///     The indices of the element.
            /// </param>
            /// <returns>
            ///     True if the <see cref="IElementAccessor" /> is able to set the value of the element with the provided indices; otherwise, false.
            /// </returns>
            public bool CanSetValue(object source, object[] indices)
            {
                // Reporting false tells callers that SetValue silently discards the value.
                return false;
            }

            /// <summary>
            ///     Gets an element type.
            /// </summary>
            /// <param name="source">
            ///     The source target.
            /// </param>
            /// <param name="indices">
            ///     The indices of the element.
            /// </param>
            /// <returns>
            ///     Always noop.
            /// </returns>
            public Type GetElementType(object source, object[] indices)
            {
                // Null matches the base contract for a source that cannot be accessed with the
                // given indices.
                return null;
            }

            /// <summary>
            ///     Gets an element value.
            /// </summary>
            /// <param name="source">
            ///     The source target.
            /// </param>
            /// <param name="indices">
            ///     The indices of the element.
            /// </param>
            /// <returns>
            ///     Always noop.
            /// </returns>
            public object GetValue(object source, object[] indices)
            {
                // Value.Undefined, not null, so callers can tell "no element" apart from an
                // element whose value is null.
                return Value.Undefined;
            }

            /// <summary>
            ///     Sets an element value.
            /// </summary>
            /// <param name="source">
            ///     The source target.
            /// </param>
            /// <param name="indices">
            ///     The indices of the element.
            /// </param>
            /// <param name="value">
            ///     The value to set.
            /// </param>
            /// <remarks>
            ///     Always noop.
            /// </remarks>
            public void SetValue(object source, object[] indices, object value)
            {
            }

            /// <summary>
            /// The Noop accessor never changes anything, so there is nothing to observe.
            /// </summary>
            public IChangeToken CreateChangeToken(object source, object[] indices)
            {
                return ChangeToken.Never;
            }
        }

        /// <summary>
        ///     An <see cref="IElementAccessor" /> that always throws when invoked.
        /// </summary>
        private class InvalidElementAccessor : IElementAccessor
        {
            /// <summary>
            ///     Gets the attributes bound to an element.
            /// </summary>
            /// <param name="source">
            ///     The source target.
            /// </param>
            /// <returns>
            ///     The attributes bound to the property, or an empty list if no attributes are found.
            /// </returns>
            public IEnumerable<Attribute> GetAttributes(object source)
            {
                // Attribute lookup does not throw here even though the value accessors do; only
                // GetValue and SetValue fail.
                return Enumerable.Empty<Attribute>();
            }

            /// <summary>
            ///     Returns a boolean indicating that no element can be reached.
            /// </summary>
            /// <param name="source">
            ///     The source target.
            /// </param>
            /// <param name="indices">
            ///     The indices of the element.
            /// </param>
            /// <returns>
            ///     False.
            /// </returns>
            public bool CanGetValue(object source, object[] indices)
            {
                // Callers that check CanGetValue first never reach the throwing GetValue.
                return false;
            }

            /// <summary>
            ///     Returns a boolean indicating that the element cannot be set.
            /// </summary>
            /// <param name="source">
            ///     The source target.
            /// </param>
            /// <param name="indices">
            ///     The indices of the element.
            /// </param>
            /// <returns>
            ///     False.
            /// </returns>
            public bool CanSetValue(object source, object[] indices)
            {
                // Callers that check CanSetValue first never reach the throwing SetValue.
                return false;
            }

            /// <summary>
            ///     Gets an element type.
            /// </summary>
            /// <param name="source">
            ///     The source target.
            /// </param>
            /// <param name="indices">
            ///     The indices of the element.
            /// </param>
            /// <returns>
            ///     Always null.
            /// </returns>
            public Type GetElementType(object source, object[] indices)
            {
                // Null matches the base contract for a source that cannot be accessed, so type
                // probing does not throw.
                return null;
            }

            /// <summary>
            ///     Gets an element value.
            /// </summary>
            /// <param name="source">
            ///     The source target.
            /// </param>
            /// <param name="indices">
            ///     The indices of the element.
            /// </param>
            public object GetValue(object source, object[] indices)
            {
                // Reaching this means the caller ignored CanGetValue, which always reports false
                // for this accessor.
                throw new NotSupportedException();
            }

            /// <summary>
            ///     Sets an element value.
            /// </summary>
            /// <param name="source">
            ///     The source target.
            /// </param>
            /// <param name="indices">
            ///     The indices of the element.
            /// </param>
            /// <param name="value">
            ///     The value to set.
            /// </param>
            public void SetValue(object source, object[] indices, object value)
            {
                // Reaching this means the caller ignored CanSetValue, which always reports false
                // for this accessor.
                throw new NotSupportedException();
            }

            /// <summary>
            /// Creating a token does not throw; it simply never fires.
            /// </summary>
            public IChangeToken CreateChangeToken(object source, object[] indices)
            {
                return ChangeToken.Never;
            }
        }
    }
}
