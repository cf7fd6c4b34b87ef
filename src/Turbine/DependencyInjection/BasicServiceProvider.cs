using System;
    using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Threading;
using Turbine;
using Turbine.Collections;
using Turbine.Logging;

namespace Turbine.DependencyInjection {
    /// <summary>
    /// A basic service provider that supports registration of dependencies.
    /// </summary>
    public class BasicServiceProvider : DisposableObject, IServiceProvider {

        /// <summary>
        /// Pairs a registration with the lifetime manager that caches its value for this provider.
        /// </summary>
        private struct ServiceRegistrationEntry {

            /// <summary>
            /// The registration.
            /// </summary>
            public ServiceDescriptor Registration { get; }
            /// <summary>
            /// The lifetime manager, created from the lifetime factory or the lifetime manager instance on the registration.
            /// </summary>
            public LifetimeManager LifetimeManager { get; }

            /// <summary>
            /// Constructs a new <see cref="ServiceRegistrationEntry"/> using the specified <see cref="ServiceDescriptor"/>.
            /// </summary>
            public ServiceRegistrationEntry(IServiceProvider serviceProvider, ServiceDescriptor registration) {
                Guard.Argument.IsNotNull(registration, nameof(registration));

                this.Registration = registration;
                // An instance manager on the registration wins; otherwise the factory makes one
                // per provider, receiving the provider being built.
                this.LifetimeManager = registration.LifetimeManagerInstance ?? registration.LifetimeManagerFactory(serviceProvider);

                Guard.State.IsNotNull(LifetimeManager, "Lifetime manager failed to be created.");
            }
        }

        /// <summary>
        /// An empty service provider that never provides an instance of a requested type.
        /// </summary>
        public static readonly IServiceProvider Empty = new BasicServiceProvider(ListUtils<ServiceDescriptor>.Empty);

        /// <summary>
        /// The root service provider that will be passed to all registration creation methods to capture potential dependencies.
        /// </summary>
        public IServiceProvider ServiceProviderRoot { get; set; }

        private object syncLock = new object();

        private static Type objectType = typeof(object);
        private static Type ienumerableType = typeof(System.Collections.IEnumerable);
        private static Type openIEnumerableType = typeof(IEnumerable<>);

        private IDictionary<Type, MethodInfo> enumerableCastLookup = new Dictionary<Type, MethodInfo>();
        private IDictionary<Type, ServiceRegistrationEntry[]> registrationsMap;
        private IDictionary<int, IsBuildingTrackingServiceProvider> buildProviders = new Dictionary<int, IsBuildingTrackingServiceProvider>();
        private IServiceProvider buildResolvingFallbackProvider;

        /// <summary>
        /// Constructs a new <see cref="BasicServiceProvider"/> instance using the specified service provider registrations.
        /// </summary>
        public BasicServiceProvider(IList<ServiceDescriptor> registrations)
            : this(registrations, null) {
        }

        /// <summary>
        /// Constructs a new <see cref="BasicServiceProvider"/> instance using the specified service provider registrations and a build assistance provider to resolve dependencies while building registration instances.
        /// </summary>
        public BasicServiceProvider(IList<ServiceDescriptor> registrations, IServiceProvider buildAssistanceProvider) {

            Guard.Argument.IsNotNull(registrations, nameof(registrations));

            this.buildResolvingFallbackProvider = buildAssistanceProvider;

            // The provider registers itself as a singleton IServiceProvider after the caller's
            // registrations, so it is the last entry and wins single resolution of
            // IServiceProvider.
            var registrationsMap = registrations.Concat(new ServiceDescriptor(
                    typeof(IServiceProvider),
                    c => this,
                    new SingletonLifetimeManager(),
                    ServiceOptions.None)).GroupBy(
                registration => registration.TargetType).Select(
                registrationsByType => new {
                    TargetType = registrationsByType.Key,
                    RegistrationEntries = registrationsByType.Select(
                        r => new ServiceRegistrationEntry(this, r))
                });

            // Each type maps to an array in registration order; GetService returns the last
            // element, GetAllServices enumerates all of them.
            this.registrationsMap = registrationsMap.ToDictionary(
                e => e.TargetType,
                e => e.RegistrationEntries.ToArray());

            // Force creation of any auto-resolve objects.
            foreach(var entry in this.registrationsMap.SelectMany(e => e.Value).Where(e => e.Registration.IsAutoResolve)) {
                // Auto-resolve instances are built during construction, so any failure in their
                // factories surfaces from the constructor.
                this.GetRegistrationValue(entry);
            }
        }

        /// <summary>
        /// Gets an instance of the specified type from this service provider.
        /// </summary>
        /// <param name="type">The type for which to return an instance.</param>
        /// <returns>The instance for the requested type.</returns>
        public object GetService(Type type) {

            this.CheckDisposed();

            bool resolveAll = false;
            // The non-generic IEnumerable resolves every registration of object and returns the
            // untyped sequence.
            if (type == ienumerableType) {
                // General enumerable does not allow generic arguments, resolve it as an object enumerable.
                type = objectType;
                resolveAll = true;
            } else {
                var typeInfo = type.GetTypeInfo();
                // IEnumerable<T> resolves all registrations of T; for example IEnumerable<ILogger>
                // looks up ILogger.
                if (typeInfo.IsGenericType && type.GetGenericTypeDefinition() == openIEnumerableType) {
                    type = typeInfo.GetGenericArguments()[0];
                    resolveAll = true;
                }
            }

            ServiceRegistrationEntry[] typeRegistrations;
            lock (syncLock) {
                // The map is nulled on dispose; this catches disposal racing past CheckDisposed.
                if (registrationsMap == null) {
                    throw new ObjectDisposedException(this.ToString());
                }

                // An unregistered type yields null rather than throwing.
                if (!registrationsMap.TryGetValue(type, out typeRegistrations)) {
                    // Cannot provide value.
                    return null;
                }
            }

            // Here we know we have registrations for the specified type.
            if (typeRegistrations.Length == 0) {
                // We don't have any registrations for this type. Return nothing.
                return null;
            }

            if (resolveAll) {
                // Returns a best effort teyped enumerable of all registrations for the requested item.
                return GetAllServices(type, typeRegistrations);
            }

            // Return last registered instance.
            return this.GetRegistrationValue(typeRegistrations[typeRegistrations.Length - 1]);
        }

        private object GetAllServices(Type type, ServiceRegistrationEntry[] typeRegistrations) {
            // Object list and the type known at runtime are not compatible.
            // We need to use Linq.Enumerable and reflection to construct 
            // an enumerable of the requested type.
            var typeInstances = typeRegistrations.Select(e => GetRegistrationValue(e));

            if (type == typeof(object)) {
                return typeInstances;
            }

            // Need to cast to typed enumerable. Use Enumerable.Cast<T> method.
            MethodInfo castMethod;
            // The cast method cache is read and written under syncLock.
            lock (syncLock) {
                if(!enumerableCastLookup.TryGetValue(type, out castMethod)) {
                    castMethod = typeof(Enumerable).GetTypeInfo()
                        .GetMethod(nameof(Enumerable.Cast), BindingFlags.Public | BindingFlags.Static)
                        .MakeGenericMethod(type);

                    enumerableCastLookup.Add(type, castMethod);
                }
            }

            // Enumerable.Cast<T> wraps the object sequence so it can be used as IEnumerable<T>; a
            // value not of type T throws when enumerated.
            return castMethod.Invoke(null, new object[] { typeInstances });
        }

        /// <inheritdoc />
        protected override void OnDisposed() {
            base.OnDisposed();

            var logger = LogManager.GetLogger<BasicServiceProvider>();

            IDictionary<Type, ServiceRegistrationEntry[]> registrationsMap = null;
            // The map is detached under the lock so concurrent GetService calls see disposal, then
            // lifetimes are disposed outside the lock.
            lock (syncLock) {
                this.buildResolvingFallbackProvider = null;
                registrationsMap = this.registrationsMap;
                this.registrationsMap = null;
            }

            if (registrationsMap != null) {
                foreach (var registrationTypeEntry in registrationsMap) {
                    foreach (var registrationEntry in registrationTypeEntry.Value) {
                        // One failing lifetime manager is logged and skipped so the rest still get
                        // disposed.
                        try {
                            registrationEntry.LifetimeManager?.Dispose();
                        } catch (Exception ex) {
                            logger.Warn("Failed to dispose of \"{0}\" entry: {1}", registrationEntry.Registration.TargetType, ex);
                        }
                    }
                }
            }
        }

        private object GetRegistrationValue(ServiceRegistrationEntry registrationEntry) {

            CheckDisposed();

            object registrationValue = registrationEntry.LifetimeManager.Value;
            // Fast path without locking, taken only once the lifetime manager reports both a value
            // and completed initialization.
            if (registrationValue != LifetimeManager.Undefined) {
                // Registration value is set, if the lifetime manager has been initialized return the value immediately.
                if(registrationEntry.LifetimeManager.IsInitialized) {
                    return registrationValue;
                }
            }

            // Locking on the registration serialises building of that one registration while
            // different registrations can build concurrently.
            lock (registrationEntry.Registration) {
                // If the value is set in the meanwhile, return it. Otherwise construct the value.
                registrationValue = registrationEntry.LifetimeManager.Value;
                // A set value is returned here even before SetInitialized, so a re-entrant request
                // on the same thread receives the partly set-up instance.
                if (registrationValue != LifetimeManager.Undefined) {
                    return registrationValue;
                }

                // Here we are guaranteed only one instance of the registration execution per service provider.
                bool createdBuildProvider = false;
                int currentThreadId = Thread.CurrentThread.ManagedThreadId;
                IsBuildingTrackingServiceProvider isBuildingServiceProvider;
                // Only the outermost build on a thread creates the tracking provider; nested
                // builds on that thread reuse it so their types share one building set.
                lock (syncLock) {
                    if (!this.buildProviders.TryGetValue(currentThreadId, out isBuildingServiceProvider)) {
                        // Factories resolve through the root provider when one is set, and the
                        // fallback provider is consulted through a composite.
                        var finalBuildProvider = ServiceProviderRoot ?? this;
                        IServiceProvider trackingBuildProvider;
                        if (buildResolvingFallbackProvider != null) {
                            var compositeBuildServiceProvider = new CompositeServiceProvider(finalBuildProvider, buildResolvingFallbackProvider);
                            trackingBuildProvider = compositeBuildServiceProvider;
                        } else {
                            trackingBuildProvider = finalBuildProvider;
                        }

                        isBuildingServiceProvider = new IsBuildingTrackingServiceProvider(trackingBuildProvider, registrationEntry.Registration.TargetType);
                        this.buildProviders.Add(currentThreadId, isBuildingServiceProvider);
                        createdBuildProvider = true;
                    }
                }

                try {
                    // Create instance.
                    isBuildingServiceProvider.OnBuildStart(registrationEntry.Registration.TargetType);
                    // The factory receives the tracking provider rather than this provider, so
                    // re-requesting a type under construction throws CircularDependencyException.
                    registrationValue = registrationEntry.Registration.ImplementationFactory(isBuildingServiceProvider);

                    // Set the instance in the lifetime manager so it can be returned again without
                    // needing to go through the creation process.
                    registrationEntry.LifetimeManager.Value = registrationValue;
                } finally {
                    // Reset build tracking
                    isBuildingServiceProvider.OnBuildEnd(registrationEntry.Registration.TargetType);
                    // Only the thread's outermost build removes the entry, leaving nested builds
                    // their shared tracker.
                    if (createdBuildProvider) {
                        lock (syncLock) {
                            (isBuildingServiceProvider as IDisposable)?.Dispose();
                            isBuildingServiceProvider = null;
                            // Set to null in the build providers dictionary. When building is done no stale providers should be referenced.
                            buildProviders.Remove(currentThreadId);
                        }
                    }
                }

                // Inform base provider that a check has been created. Base provider can use this to specialize follow-up operations.
                this.OnRegistrationBuilt(registrationEntry.Registration, registrationEntry.LifetimeManager, registrationValue);
                // The callback runs after property and method injection by OnRegistrationBuilt,
                // and before the value is marked initialized.
                registrationEntry.Registration.OnBuilt?.Invoke(this, registrationValue);

                // Notify the lifetime manager that we are done setting up the value on this service provider call.
                registrationEntry.LifetimeManager.SetInitialized();

                return registrationValue;
            }
        }

        /// <summary>
        /// Default behaviour injects members marked with DependencyAttribute, including non-public
        /// ones, using the root provider when set.
        /// </summary>
        protected virtual void OnRegistrationBuilt(ServiceDescriptor serviceDescriptor, LifetimeManager lifetimeManager, object value) {
            if (value != null) {
                (ServiceProviderRoot ?? this).InjectDependencies(value, true);
            }
        }
    }
}
