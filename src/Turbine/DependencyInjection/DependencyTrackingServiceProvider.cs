using System;
using System.Collections.Generic;
using System.Threading;

namespace Turbine.DependencyInjection {
    /// <summary>
    /// An <see cref="IServiceProvider"/> which tracks dependencies between services.
    /// </summary>
    public class DependencyTrackingServiceProvider : IServiceProvider {

        /// <summary>
        /// The service provider root.
        /// </summary>
        public IServiceProvider BaseServiceProvider { get; }

        private object threadLock = new object();

        // Thread id keyed stack of service type hashsets, for each time a service is created a new hashset will be pushed
        // to be able to track dependencies occurring during said service creation.
        private IDictionary<int, Stack<HashSet<Type>>> threadLoadingStack = new Dictionary<int, Stack<HashSet<Type>>>();
        // Dependencies between service types.
        private IDictionary<Type, HashSet<Type>> serviceTypeDependencies = new Dictionary<Type, HashSet<Type>>();

        public DependencyTrackingServiceProvider(IServiceProvider baseServiceProvider) {
            Guard.Argument.IsNotNull(baseServiceProvider, nameof(baseServiceProvider));

            this.BaseServiceProvider = baseServiceProvider;
        }

        /// <summary>
        /// Inspects the current type dependencies.
        /// </summary>
        /// <param name="inspector">Action to execute while type dependencies graph is being inspected.</param>
        public void Inspect(Action<IDictionary<Type, HashSet<Type>>> inspector) {
            Guard.Argument.IsNotNull(inspector, nameof(inspector));

            lock (threadLock) {
                inspector(this.serviceTypeDependencies);
            }
        }

        public object GetService(Type serviceType) {
            int currentThreadId = Thread.CurrentThread.ManagedThreadId;

            Stack<HashSet<Type>> currentThreadStack;

            bool present = false;
            lock (threadLock) {
                if (this.threadLoadingStack.TryGetValue(currentThreadId, out currentThreadStack)) {

                    if (currentThreadStack.Count > 0) {
                        // The requested type is recorded against the service currently being built
                        // on this thread.
                        currentThreadStack.Peek().Add(serviceType);
                    }

                }

                // A type already in the graph is passed straight through without tracking again.
                present = this.serviceTypeDependencies.ContainsKey(serviceType);
            }

            if (present) {
                // Types whose build made no requests are never added to the graph, so they are
                // tracked again on every request.
                return this.BaseServiceProvider.GetService(serviceType);
            }

            lock (threadLock) {
                if (currentThreadStack == null) {
                    currentThreadStack = new Stack<HashSet<Type>>();
                    this.threadLoadingStack.Add(currentThreadId, currentThreadStack);
                }

                // A fresh set collects whatever the base provider requests while this type is
                // being built.
                currentThreadStack.Push(new HashSet<Type>());
            }

            // Called outside the lock so nested resolutions on this thread can record into the
            // pushed set.
            object instance = this.BaseServiceProvider.GetService(serviceType);

            lock (threadLock) {
                // The pop happens without a finally, so an exception from the base provider leaves
                // that set on the thread's stack.
                var dependencies = currentThreadStack.Pop();
                if (dependencies.Count > 0 && !this.serviceTypeDependencies.ContainsKey(serviceType)) {
                    // Another thread may already have recorded this type in the meantime.
                    this.serviceTypeDependencies.Add(serviceType, dependencies);
                }
            }

            return instance;
        }
    }
}
