using System;
using System.Collections.Generic;
using System.Linq;

namespace Turbine.DependencyInjection {
    /// <summary>
    /// An <see cref="IServiceProvider"/> implementation which detects circular dependencies while build is in progress.
    /// </summary>
    public class IsBuildingTrackingServiceProvider : IServiceProvider {

        /// <summary>
        /// Gets the base service provider.
        /// </summary>
        public IServiceProvider BaseServiceProvider { get; }

        /// <summary>
        /// Gets the root build trigger type.
        /// </summary>
        public Type RootType { get; private set; }

        /// <summary>
        /// Types whose factories are currently running within one outermost build. Not
        /// synchronised, and the owning provider uses one instance per thread.
        /// </summary>
        private HashSet<Type> building = new HashSet<Type>();

        /// <summary>
        /// Constructs a new <see cref="IsBuildingTrackingServiceProvider"/> using the specified base service provider and root type.
        /// </summary>
        public IsBuildingTrackingServiceProvider(IServiceProvider baseServiceProvider, Type rootType) {
            Guard.Argument.IsNotNull(baseServiceProvider, nameof(baseServiceProvider));

            this.BaseServiceProvider = baseServiceProvider;
            this.RootType = rootType;
        }

        /// <summary>
        /// Gets whether or not the provider is building an instance of the specified type.
        /// </summary>
        public bool IsBuilding(Type type) {
            return building.Contains(type);
        }

        /// <summary>
        /// Called by provider when an instance of the specified type is about to be built..
        /// </summary>
        public void OnBuildStart(Type type) {
            building.Add(type);
        }

        /// <summary>
        /// Called by provider when an instance of the specified type is no longer being built.
        /// </summary>
        public void OnBuildEnd(Type type) {
            // Called from a finally block, so a failing factory still clears its type.
            building.Remove(type);
        }

        public object GetService(Type serviceType) {
            if (IsBuilding(serviceType)) {
                // Detected circular dependency.
                throw new CircularDependencyException(serviceType, RootType, RootType);
            }

            return BaseServiceProvider.GetService(serviceType);
        }
    }
}
