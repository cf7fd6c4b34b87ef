/*
 * Holds an ordered list of resource providers and acts as a single provider by asking each one in
 * turn. It can be filled like any IList until it is sealed. Sealing also seals every member that
 * supports it and swaps the backing list for the result of ToReadOnlyList, after which all IList
 * members delegate to that list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Turbine.Collections;
using Turbine.ComponentModel;

namespace Turbine.Resources
{
    /// <summary>
    /// Represents a list of resource providers that becomes read-only once sealed.
    /// </summary>
    public class ResourceProviderList : SealableObject, IList<IResourceProvider>, IResourceProvider
    {
        private IList<IResourceProvider> baseList;

        /// <summary>
        /// Constructs an instance of this class.
        /// </summary>
        public ResourceProviderList()
        {
            this.baseList = new List<IResourceProvider>();
        }

        /// <summary>
        /// Constructs an instance of this class.
        /// </summary>
        /// <param name="resourceProviders">The resource providers.</param>
        public ResourceProviderList(IEnumerable<IResourceProvider> resourceProviders)
        {
            // Null providers are dropped here, so a sequence of three providers with one null
            // gives a list with Count 2.
            this.baseList = resourceProviders.Where(rp => rp != null).ToList();
        }

        protected override void OnSealed()
        {
            // Seals the items before the list itself is replaced, so the members are frozen
            // together with the list.
            baseList.OfType<ISealable>().SealItems();
            baseList = baseList.ToReadOnlyList();
            
            base.OnSealed();
        }

        /// <inheritdoc />
        public bool IsResident(IResourceMetadata resourceMetadata)
        {
            // Residency is decided by the first provider that returns info. If that info reports
            // not resident, the result is false even when a later provider could supply a resident
            // copy. When no provider returns info the result is also false.
            return GetResource(resourceMetadata)?.IsResident ?? false;
        }

        /// <inheritdoc />
        public IResourceInfo GetResource(IResourceMetadata resourceMetadata)
        {
            // Walks providers in list order and returns the first non-null info, so earlier
            // providers take precedence; e.g. with [A, B] where A returns null and B returns info,
            // B's info is returned.
            for (var i = 0; i < Count; i++)
            {
                var resp = this[i];
                var resourceInfo = resp.GetResource(resourceMetadata);
                if (resourceInfo != null)
                {
                    return resourceInfo;
                }
            }
            return null;
        }

        #region IList<IResourceProvider> implementation
        public int Count { get { return baseList.Count; } }
        public bool IsReadOnly { get { return baseList.IsReadOnly; } }
        public IResourceProvider this[int index] { get { return baseList[index]; } set { baseList[index] = value; } }
        public int IndexOf(IResourceProvider item) { return baseList.IndexOf(item); }
        public void Insert(int index, IResourceProvider item) { baseList.Insert(index, item); }
        public void RemoveAt(int index) { baseList.RemoveAt(index); }
        public void Add(IResourceProvider item) { baseList.Add(item); }
        public void Clear() { baseList.Clear(); }
        public bool Contains(IResourceProvider item) { return baseList.Contains(item); }
        public void CopyTo(IResourceProvider[] array, int arrayIndex) { baseList.CopyTo(array, arrayIndex); }
        public bool Remove(IResourceProvider item) { return baseList.Remove(item); }
        public IEnumerator<IResourceProvider> GetEnumerator() { return baseList.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return baseList.GetEnumerator(); }
        #endregion
    }
}
