/*
 * Combines several IServiceProvider instances into one and exposes them as an ordinary list whose
 * members all forward to a private List. Providers are consulted in list order, so inserting a
 * provider at index 0 gives it precedence for single lookups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Turbine.DependencyInjection
{
    /// <summary>
    /// A basic implementation that wraps and delegates service resolution requests
    /// to a list of <see cref="IServiceProvider"/> implementations.
    /// </summary>
    public class ServiceProviderList : IServiceProvider, IList<IServiceProvider>
    {
        private IList<IServiceProvider> baseList;

        public ServiceProviderList()
        {
            baseList = new List<IServiceProvider>();
        }

        public ServiceProviderList(IEnumerable<IServiceProvider> providers)
        {
            // Copies the sequence, so later changes to the source collection do not affect this
            // list.
            baseList = new List<IServiceProvider>(providers);
        }

        #region Implementation of IServiceProvider
        public object GetService(Type serviceType)
        {
            // Collection requests are merged: each provider is asked, a null answer counts as
            // empty, and the results are concatenated in provider order. The query is deferred, so
            // providers are asked only when the result is enumerated, and again on each
            // enumeration.
            if (typeof(IEnumerable).IsAssignableFrom(serviceType))
            {
                var services = this.SelectMany(sp => ((IEnumerable)sp.GetService(serviceType) ?? Enumerable.Empty<object>()).OfType<object>());
                if (serviceType.IsGenericType && serviceType.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                {
                    // Enumerable.Cast<T> is built through reflection so that an IEnumerable<T>
                    // request gets a typed sequence; an element that is not a T throws when
                    // enumeration reaches it.
                    return typeof(Enumerable).GetMethod(nameof(Enumerable.Cast)).MakeGenericMethod(serviceType.GetGenericArguments()[0]).Invoke(null, new object[] { services });
                }
                return services;
            }

            // A single lookup stops at the first provider that returns non-null, and later
            // providers are not asked. The result is null when no provider answers or the list is
            // empty.
            return this.Select(sp => sp.GetService(serviceType)).Where(service => service != null).FirstOrDefault();
        }
        #endregion

        #region List overloads.  Just wraps generic list.
        public IServiceProvider this[int index] { get => this.baseList[index]; set => this.baseList[index] = value; }

        public int Count => this.baseList.Count;

        public bool IsReadOnly => this.baseList.IsReadOnly;

        public void Add(IServiceProvider item)
        {
            this.baseList.Add(item);
        }

        public void Clear()
        {
            this.baseList.Clear();
        }

        public bool Contains(IServiceProvider item)
        {
            return this.baseList.Contains(item);
        }

        public void CopyTo(IServiceProvider[] array, int arrayIndex)
        {
            this.baseList.CopyTo(array, arrayIndex);
        }

        public IEnumerator<IServiceProvider> GetEnumerator()
        {
            return this.baseList.GetEnumerator();
        }

        public int IndexOf(IServiceProvider item)
        {
            return baseList.IndexOf(item);
        }

        public void Insert(int index, IServiceProvider item)
        {
            baseList.Insert(index, item);
        }

        public bool Remove(IServiceProvider item)
        {
            return this.baseList.Remove(item);
        }

        public void RemoveAt(int index)
        {
            baseList.RemoveAt(index);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.baseList.GetEnumerator();
        }
        #endregion
    }
}
