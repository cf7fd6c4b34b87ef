using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Turbine.Reflection
{
    /// <summary>
    /// Provides a list implementation for accessor providers.
    /// </summary>
    public class AccessorProviderList : IAccessorProvider, IList<IAccessorProvider>
    {
        /// <summary>
        /// Order is priority: lookups ask providers from index 0 up and take the first non-null
        /// answer.
        /// </summary>
        IList<IAccessorProvider> baseList;

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessorProviderList"/> class.
        /// </summary>
        public AccessorProviderList()
            : this(Enumerable.Empty<IAccessorProvider>())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessorProviderList"/> class.
        /// </summary>
        /// <param name="accessorProviders">Inner accessor providers.</param>
        public AccessorProviderList(IList<IAccessorProvider> accessorProviders)
        {
            Guard.Argument.IsNotNull(accessorProviders, nameof(accessorProviders));

            // The given list is kept by reference, not copied, so later changes to it show here
            // and the other way round. A read-only list makes Add and Remove throw.
            this.baseList = accessorProviders;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessorProviderList"/> class.
        /// </summary>
        /// <param name="accessorProviders">Inner accessor providers.</param>
        public AccessorProviderList(IEnumerable<IAccessorProvider> accessorProviders)
        {
            // Copies into a new, writable List, and a null argument throws from the List
            // constructor. The parameterless constructor lands here, since Enumerable.Empty is
            // typed as IEnumerable.
            this.baseList = new List<IAccessorProvider>(accessorProviders);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccessorProviderList"/> class.
        /// </summary>
        /// <param name="accessorProviders">Inner accessor providers.</param>
        public AccessorProviderList(params IAccessorProvider[] accessorProviders)
        {
            Guard.Argument.IsNotNull(accessorProviders, nameof(accessorProviders));

            // Copies the array, so later changes to the caller's array do not show here.
            this.baseList = accessorProviders.ToList();
        }

        /// <summary>
        /// Gets or sets the <see cref="IAccessorProvider"/> at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>
        /// The <see cref="IAccessorProvider"/> at the specified index.
        /// </returns>
        public IAccessorProvider this[int index]
        {
            get { return baseList[index]; }
            // Replacing an entry changes lookup priority at once.
            set { baseList[index] = value; }
        }

        /// <summary>
        /// Gets the number of items in the list.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        public int Count
        {
            get { return baseList.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether the list is ReadOnly.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is ReadOnly; otherwise, <c>false</c>.
        /// </value>
        public bool IsReadOnly
        {
            // Reports the wrapped list's state, which is true only when wrapping a read-only list.
            get { return baseList.IsReadOnly; }
        }

        /// <summary>
        /// Adds an <see cref="IAccessorProvider"/> to the list.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Add(IAccessorProvider item)
        {
            baseList.Add(item);
        }

        /// <summary>
        /// Clears the list.
        /// </summary>
        public void Clear()
        {
            baseList.Clear();
        }

        /// <summary>
        /// Determines whether if the specified item is contained in the list.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        /// <c>true</c> if the specified item is contained in the list; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(IAccessorProvider item)
        {
            return baseList.Contains(item);
        }

        /// <summary>
        /// Copies the list to an array.
        /// </summary>
        /// <param name="array">The array to which to copy the list.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        public void CopyTo(IAccessorProvider[] array, int arrayIndex)
        {
            baseList.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>
        /// The enumerator.
        /// </returns>
        public IEnumerator<IAccessorProvider> GetEnumerator()
        {
            return baseList.GetEnumerator();
        }

        /// <summary>
        /// Determines the index of the specified item in the list.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        /// The index of the specified item, or <c>-1</c> when it is not in the list.
        /// </returns>
        public int IndexOf(IAccessorProvider item)
        {
            return baseList.IndexOf(item);
        }

        /// <summary>
        /// Inserts an item in the list.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The item to insert in the list.</param>
        public void Insert(int index, IAccessorProvider item)
        {
            baseList.Insert(index, item);
        }

        /// <summary>
        /// Removes an item from the list.
        /// </summary>
        /// <param name="item">The item to remove.</param>
        /// <returns>
        /// <c>true</c> if the item was removed; otherwise <c>false</c>.
        /// </returns>
        public bool Remove(IAccessorProvider item)
        {
            return baseList.Remove(item);
        }

        /// <summary>
        /// Removes an item from the list.
        /// </summary>
        /// <param name="index">The index.</param>
        public void RemoveAt(int index)
        {
            baseList.RemoveAt(index);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return baseList.GetEnumerator();
        }


        /// <summary>
        /// Gets the property accessor for the specified instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="propertyName">The property name.</param>
        /// <param name="flags">The binding flags.</param>
        /// <returns>
        /// An <see cref="IPropertyAccessor" /> for the specified instance.
        /// </returns>
        public IPropertyAccessor GetPropertyAccessor(object instance, string propertyName, BindingFlags flags)
        {
            // Later providers are never asked once one returns an accessor. Returns null when none
            // does or the list is empty.
            for (int i = 0; i < this.Count; i++)
            {
                var accessor = this[i].GetPropertyAccessor(instance, propertyName, flags);

                if (accessor != null)
                {
                    return accessor;
                }
            }

            return null;
        }


        /// <summary>
        /// Gets the property accessor by type.
        /// </summary>
        /// <param name="instanceType">Type of the instance.</param>
        /// <param name="propertyName">The property name.</param>
        /// <param name="flags">The binding flags.</param>
        /// <returns>
        /// An <see cref="IPropertyAccessor" /> for the specified instance.
        /// </returns>
        public IPropertyAccessor GetPropertyAccessorByType(Type instanceType, string propertyName, BindingFlags flags)
        {
            // Same first-match rule as GetPropertyAccessor, keyed by type.
            for (int i = 0; i < this.Count; i++)
            {
                var accessor = this[i].GetPropertyAccessorByType(instanceType, propertyName, flags);

                if (accessor != null)
                {
                    return accessor;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the element accessor for getting and setting elements.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>
        /// An <see cref="IElementAccessor"/> for the specified instance.
        /// </returns>
        public IElementAccessor GetElementAccessor(object instance)
        {
            // The first non-null element accessor wins; null when no provider has one.
            for (int i = 0; i < this.Count; i++)
            {
                var accessor = this[i].GetElementAccessor(instance);

                if (accessor != null)
                {
                    return accessor;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the properties accessible by the <see cref="IPropertyAccessor"/>.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="flags">The binding flags.</param>
        /// <returns>
        /// A collection of the registered properties.
        /// </returns>
        public IEnumerable<PropertyDescription> GetProperties(object instance, BindingFlags flags)
        {
            // Concatenates every provider's properties in list order, with no removal of duplicate
            // names. The result is deferred, so providers are asked only when it is enumerated,
            // against the list as it is then.
            return this.SelectMany(e => e.GetProperties(instance, flags));
        }

        /// <summary>
        /// Gets the properties accessible by the <see cref="IPropertyAccessor"/>.
        /// </summary>
        /// <param name="instanceType">Type of the instance.</param>
        /// <param name="flags">The binding flags.</param>
        /// <returns>
        /// A collection of the registered properties.
        /// </returns>
        public IEnumerable<PropertyDescription> GetPropertiesByType(Type instanceType, BindingFlags flags)
        {
            // Same deferred concatenation as GetProperties.
            return this.SelectMany(e => e.GetPropertiesByType(instanceType, flags));
        }
    }
}
