using System;
using System.Collections.Generic;
using System.Linq;

namespace Turbine.DependencyInjection {
    /// <summary>
    /// A <see cref="IServiceProvider"/> implementation that detects circular dependencies.
    /// </summary>
    public class CircularDependencyTrackingServiceProvider : IServiceProvider {

        /// <summary>
        /// Gets the base service provider.
        /// </summary>
        public IServiceProvider BaseServiceProvider { get; }

        /// <summary>
        /// Types currently being resolved through this provider, the most recent on top. Not
        /// synchronised, so one instance suits one thread.
        /// </summary>
        private Stack<Type> BuildStack { get; } = new Stack<Type>();

        /// <summary>
        /// Constructs a new <see cref="CircularDependencyTrackingServiceProvider"/> using the specified base service provider.
        /// </summary>
        public CircularDependencyTrackingServiceProvider(IServiceProvider baseServiceProvider) {
            Guard.Argument.IsNotNull(baseServiceProvider, nameof(baseServiceProvider));

            this.BaseServiceProvider = baseServiceProvider;
        }

        public object GetService(Type serviceType) {
            // A type already on the stack means it was requested again while it was still being
            // resolved.
            if (BuildStack.Contains(serviceType)) {
                // First() on a Stack yields the most recently pushed type, so both reported types
                // are the innermost request.
                throw new CircularDependencyException(serviceType, BuildStack.First() /*circular*/, BuildStack.First());
            }

            try {
                BuildStack.Push(serviceType);
                return BaseServiceProvider.GetService(serviceType);
            } finally {
                // Popping in finally keeps the stack balanced when resolution throws.
                BuildStack.Pop();
            }
        }
    }
}
