using System;
using System.Collections.Generic;
using Turbine.Collections;

namespace Turbine.ComponentModel
{
    /// <summary>
    /// Implements INotifyPropertyChanged and allows object sealing (to create immutable objects).
    /// </summary>
    public class SealableNotificationObject : NotificationObject, ISealable
    {
        public SealableNotificationObject()
        {
            IsSealed = false;
        }

        /// <summary>
        /// Gets a value indicating whether the object has been sealed.
        /// </summary>
        /// <seealso cref="Seal"/>
        public bool IsSealed
        {
            get;
            private set;
        }

        /// <summary>
        /// Makes the object immutable (idempotent).
        /// </summary>
        public void Seal()
        {
            // Repeated calls return here, so OnSealed runs at most once per object.
            if (IsSealed)
            {
                return;
            }

            // The flag is set before OnSealed runs, so overrides already see IsSealed as true and
            // any SetProperty call from them throws.
            IsSealed = true;

            OnSealed();
        }

        /// <summary>
        /// Called after the object is sealed.
        /// </summary>
        protected virtual void OnSealed()
        {
        }

        /// <summary>
        /// Throws an exception if the object is sealed.
        /// </summary>
        protected void VerifyAccess()
        {
            if (IsSealed)
                throw new ObjectSealedException();
        }

        /// <summary>
        /// Sets the value of a field to the specified value.
        /// </summary>
        /// <typeparam name="T">The type of the field.</typeparam>
        /// <param name="storage">The field to set.</param>
        /// <param name="value">The value to set.</param>
        /// <param name="propertyName">The name of the property the field is associated with.</param>
        /// <returns>true if the value was changed, false otherwise.</returns>
        protected override bool SetProperty<T>(ref T storage, T value, string propertyName, Action<T, T> onChange = null)
        {
            // The check comes before the base call, so a sealed object throws even when the new
            // value equals the stored one, and the base setter is never reached.
            VerifyAccess();

            return base.SetProperty(ref storage, value, propertyName, onChange);
        }

        /// <summary>
        /// Returns the specified list (if the object is not sealed)
        /// or a read-only list wrapping the specified list (if the object is sealed).
        /// </summary>
        /// <typeparam name="T">The type of the list elements.</typeparam>
        /// <param name="list">The list to return on non-sealed objects.</param>
        /// <param name="readOnlyList">
        /// The list to initialize if this is the first call on a sealed object
        /// or the already initialized list to return on any other call on a sealed object.
        /// It is initialized to a read-only list wrapping the specified <paramref name="list"/>.
        /// </param>
        protected IList<T> GetList<T>(IList<T> list, ref IList<T> readOnlyList)
        {
            // An unsealed object hands out the live list so callers can still edit it; the cached
            // wrapper is neither created nor cleared here.
            if (!IsSealed)
            {
                return list;
            }

            return GetReadOnlyList(list, ref readOnlyList);
        }

        protected IList<T> GetReadOnlyList<T>(IList<T> list, ref IList<T> readOnlyList)
        {
            // The wrapper is created once and cached in the caller's field. Later calls return
            // that wrapper even if a different list is passed. A null list leaves the field null,
            // and null is returned until a list is supplied.
            if (null == readOnlyList
                && null != list)
            {
                readOnlyList = ReadOnlyCollectionUtils.Create(list);
            }

            return readOnlyList;
        }

        /// <summary>
        /// Follows the same rules as GetList, applied to dictionaries.
        /// </summary>
        protected IDictionary<T, K> GetDictionary<T, K>(IDictionary<T, K> dictionary, ref IDictionary<T, K> readOnlyDictionary)
        {
            if (!IsSealed)
            {
                return dictionary;
            }

            return GetReadOnlyDictionary(dictionary, ref readOnlyDictionary);
        }

        protected IDictionary<T, K> GetReadOnlyDictionary<T, K>(IDictionary<T, K> dictionary, ref IDictionary<T, K> readOnlyDictionary)
        {
            // Caches the wrapper on first use, in the same way as GetReadOnlyList; a null
            // dictionary yields null.
            if (null == readOnlyDictionary
                && null != dictionary)
            {
                readOnlyDictionary = ReadOnlyCollectionUtils.Create(dictionary);
            }

            return readOnlyDictionary;
        }
    }
}
