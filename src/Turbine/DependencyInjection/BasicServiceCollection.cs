/*
 * Holds an ordered, editable list of service descriptors and exposes it through the collection
 * interfaces. The fluent Add and the interface Add both drop a descriptor flagged OnlyIfNoService
 * when its target type is already registered. The indexer setter, Insert and the remaining members
 * pass straight through to the inner list with no such check.
 */
using System;
    using System.Collections.Generic;
using Turbine;

namespace Turbine.DependencyInjection {
    /// <summary>
    /// A simple <see cref="IServiceCollection"/> implementation allowing configuration of services to be provided.
    /// </summary>
    public class BasicServiceCollection : IServiceCollection {

        private IList<ServiceDescriptor> registrations;

        public int Count => registrations.Count;

        public bool IsReadOnly => false;

        public ServiceDescriptor this[int index] {
            get { return registrations[index]; }
            // Replacing an entry here skips the OnlyIfNoService check that Add applies.
            set { registrations[index] = value; }
        }

        public BasicServiceCollection() {
            registrations = new List<ServiceDescriptor>();
        }

        public BasicServiceCollection(IList<ServiceDescriptor> serviceDescriptors) {
            // Copies the given descriptors into a new list, so later changes to the caller's list
            // do not reach this collection.
            registrations = new List<ServiceDescriptor>(serviceDescriptors);
        }

        public IServiceCollection Add(ServiceDescriptor registration) {
            // A null registration is not skipped, so it is stored as is.
            if (!IsSkipped(registration)) registrations.Add(registration);
            return this;
        }

        /// <summary>
        /// An OnlyIfNoService registration is dropped when its type is already registered.
        /// </summary>
        private bool IsSkipped(ServiceDescriptor registration) {
            // For example, when a descriptor for the same target type is already registered, a
            // second descriptor flagged OnlyIfNoService returns true here and is not added.
            return registration != null
                && registration.ServiceOptions.HasFlag(ServiceOptions.OnlyIfNoService)
                && this.IsRegistered(registration.TargetType);
        }

        public int IndexOf(ServiceDescriptor item) {
            return registrations.IndexOf(item);
        }

        public void Insert(int index, ServiceDescriptor item) {
            // Inserting at a position also bypasses the OnlyIfNoService check.
            registrations.Insert(index, item);
        }

        public void RemoveAt(int index) {
            registrations.RemoveAt(index);
        }

        void ICollection<ServiceDescriptor>.Add(ServiceDescriptor item) {
            // Routes through the fluent Add, so the skip rule applies here too.
            Add(item);
        }

        public void Clear() {
            registrations.Clear();
        }

        public bool Contains(ServiceDescriptor item) {
            return registrations.Contains(item);
        }

        public void CopyTo(ServiceDescriptor[] array, int arrayIndex) {
            registrations.CopyTo(array, arrayIndex);
        }

        public bool Remove(ServiceDescriptor item) {
            return registrations.Remove(item);
        }

        public IEnumerator<ServiceDescriptor> GetEnumerator() {
            return registrations.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return registrations.GetEnumerator();
        }


    }
}
