/*
 * Provides the registration API over IServiceCollection. Every Add, AddTransient, AddSingleton and
 * AddProxy overload ends in one of the ServiceDescriptor constructors, appends the descriptor and
 * returns the same collection for chaining. Type-based registrations become factory closures that
 * call ActivatorUtils.CreateInstance with the provider when invoked. Decorate rewrites existing
 * descriptors in place, keeping each one's position, target type, options and lifetime manager
 * while wrapping its implementation factory. RunConfigureServiceMethods finds static methods
 * marked with ConfigureServicesAttribute in the loaded assemblies and calls them in priority order
 * against this collection.
 */
namespace Turbine.DependencyInjection
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Reflection;

    public static class IServiceCollectionExtensions
    {
        /// <summary>
        /// Matches TargetType by exact Type equality, so a registration for a derived or
        /// implementing type does not count. The result is true when at least one descriptor
        /// matches, and duplicates make no difference.
        /// </summary>
        public static bool IsRegistered(this IServiceCollection serviceCollection, Type type)
        {
            return serviceCollection.Where(serviceDescriptor => serviceDescriptor.TargetType == type).Any();
        }

        /// <summary>   Query if 'serviceCollection' is registered. </summary>
        ///
        /// <param name="serviceCollection">    The serviceCollection to act on. </param>
        ///
        /// <returns>   True if registered, false if not. </returns>
        public static bool IsRegistered<T>(this IServiceCollection serviceCollection)
        {
            return serviceCollection.IsRegistered(typeof(T));
        }

        /// <summary>
        /// Builds a descriptor with only a lifetime manager factory, so its ImplementationFactory
        /// stays null and any value must come from the lifetime manager; AddProxy uses this form.
        /// </summary>
        public static IServiceCollection Add(this IServiceCollection serviceCollection, Type targetType, Func<IServiceProvider, LifetimeManager> lifetimeManagerFactory, ServiceOptions serviceOptions = ServiceOptions.None)
        {
            var serviceDescriptor = new ServiceDescriptor(targetType, lifetimeManagerFactory, serviceOptions);
            serviceCollection.Add(serviceDescriptor);
            return serviceCollection;
        }

        /// <summary>
        /// Same as the factory form above, except that one LifetimeManager object is stored on the
        /// descriptor itself instead of being produced from a provider on demand.
        /// </summary>
        public static IServiceCollection Add(this IServiceCollection serviceCollection, Type targetType, LifetimeManager lifetimeManagerInstance, ServiceOptions serviceOptions = ServiceOptions.None)
        {
            var serviceDescriptor = new ServiceDescriptor(targetType, lifetimeManagerInstance, serviceOptions);
            serviceCollection.Add(serviceDescriptor);
            return serviceCollection;
        }

        public static IServiceCollection Add(this IServiceCollection serviceCollection,
            Type targetType, Type implementationType,
            Func<IServiceProvider, LifetimeManager> lifetimeManagerFactory, ServiceOptions serviceOptions = ServiceOptions.None)
        {
            // The implementation type is captured in the closure and only constructed when the
            // factory is invoked, not at registration time.
            return serviceCollection.Add(targetType, sp => ActivatorUtils.CreateInstance(sp, implementationType), lifetimeManagerFactory, serviceOptions);
        }

        public static IServiceCollection Add(this IServiceCollection serviceCollection,
            Type targetType, Func<IServiceProvider, object> implementationFactory,
            Func<IServiceProvider, LifetimeManager> lifetimeManagerFactory, ServiceOptions serviceOptions = ServiceOptions.None)
        {
            var serviceDescriptor = new ServiceDescriptor(targetType, implementationFactory, lifetimeManagerFactory, serviceOptions);
            serviceCollection.Add(serviceDescriptor);
            return serviceCollection;
        }

        /// <summary>
        /// The instance-based counterpart of the overload above; the same LifetimeManager object is
        /// kept on the descriptor.
        /// </summary>
        public static IServiceCollection Add(this IServiceCollection serviceCollection,
            Type targetType, Type implementationType,
            LifetimeManager lifetimeManagerInstance, ServiceOptions serviceOptions = ServiceOptions.None)
        {
            return serviceCollection.Add(targetType, sp => ActivatorUtils.CreateInstance(sp, implementationType), lifetimeManagerInstance, serviceOptions);
        }

        public static IServiceCollection Add(this IServiceCollection serviceCollection,
            Type targetType, Func<IServiceProvider, object> implementationFactory,
            LifetimeManager lifetimeManagerInstance, ServiceOptions serviceOptions = ServiceOptions.None)
        {
            var serviceDescriptor = new ServiceDescriptor(targetType, implementationFactory, lifetimeManagerInstance, serviceOptions);
            serviceCollection.Add(serviceDescriptor);
            return serviceCollection;
        }

        public static IServiceCollection AddTransient(this IServiceCollection serviceCollection, Type targetType, Type implementationType)
        {
            // Like the other overloads, this one calls ActivatorUtils.CreateInstance with the
            // provider, so the implementation type's constructor parameters can be resolved
            // from the container.
            return serviceCollection.Add(targetType, container => ActivatorUtils.CreateInstance(container, implementationType),
                TransientLifetimeManager.Default, ServiceOptions.None);
        }

        public static IServiceCollection AddTransient(this IServiceCollection serviceCollection, Type targetType, Func<IServiceProvider, object> implementationFactory)
        {
            // Every transient registration shares the single TransientLifetimeManager.Default
            // object, which holds no value of its own.
            return serviceCollection.Add(targetType, implementationFactory, TransientLifetimeManager.Default, ServiceOptions.None);
        }

        public static IServiceCollection AddTransient<TService, TImplementation>(this IServiceCollection serviceCollection)
            where TService : class
            where TImplementation : class, TService
        {
            // The type arguments only enforce the constraints; registration goes through the
            // Type-based overload, whose factory constructs TImplementation through
            // ActivatorUtils.
            return serviceCollection.AddTransient(typeof(TService), typeof(TImplementation));
        }

        /// <summary>   Adds a transient. </summary>
        ///
        /// <param name="serviceCollection">    The service collection. </param>
        /// <param name="targetTypeType">       Type of the instance type. </param>
        ///
        /// <returns>   An IServiceCollection. </returns>
        public static IServiceCollection AddTransient(this IServiceCollection serviceCollection, Type targetTypeType)
        {
            // Self-registration: the same type serves as the service key and as the concrete type
            // constructed.
            return serviceCollection.AddTransient(targetTypeType, targetTypeType);
        }

        /// <summary>   Adds a transient. </summary>
        ///
        /// <typeparam name="TService"> Type of the instance type. </typeparam>
        ///
        /// <param name="serviceCollection">            The service collection. </param>
        ///
        /// <returns>   An IServiceCollection. </returns>
        public static IServiceCollection AddTransient<TService>(this IServiceCollection serviceCollection)
            where TService : class
        {
            return serviceCollection.AddTransient(typeof(TService));
        }

        public static IServiceCollection AddTransient<TService>(this IServiceCollection serviceCollection, Func<IServiceProvider, TService> implementationFactory)
            where TService : class
        {
            // The lambda presents the typed factory as the object-returning factory the
            // non-generic overload expects; the factory itself runs only when the descriptor's
            // factory is invoked.
            return serviceCollection.AddTransient(typeof(TService), c => implementationFactory(c));
        }

        public static IServiceCollection AddTransient<TService, TImplementation>(this IServiceCollection serviceCollection, Func<IServiceProvider, TImplementation> implementationFactory)
            where TService : class
            where TImplementation : class, TService
        {
            // The descriptor is keyed by TService, not TImplementation, so
            // IsRegistered<TImplementation> stays false after this call.
            return serviceCollection.AddTransient(typeof(TService), c => implementationFactory(c));
        }

        public static IServiceCollection AddSingleton(this IServiceCollection serviceCollection, Type targetType, Type implementationType, ServiceOptions serviceOptions = ServiceOptions.None)
        {
            // SingletonLifetimeManager.Factory is passed as a method group, so each call of the
            // descriptor's lifetime factory creates a new SingletonLifetimeManager; the descriptor
            // holds no instance itself.
            return serviceCollection.Add(targetType, implementationType, SingletonLifetimeManager.Factory, serviceOptions);
        }

        public static IServiceCollection AddSingleton(this IServiceCollection serviceCollection, Type targetType, Func<IServiceProvider, object> implementationFactory, ServiceOptions serviceOptions = ServiceOptions.None)
        {
            return serviceCollection.Add(targetType, implementationFactory, SingletonLifetimeManager.Factory, serviceOptions);
        }

        /// <summary>
        ///     Adds a singleton.
        /// </summary>
        ///
        /// <typeparam name="TService">         Type of the service. </typeparam>
        /// <typeparam name="TImplementation">  Type of the implementation. </typeparam>
        /// <param name="serviceCollection">            The service collection. </param>
        ///
        /// <returns>
        ///     An IServiceCollection.
        /// </returns>
        public static IServiceCollection AddSingleton<TService, TImplementation>(this IServiceCollection serviceCollection, ServiceOptions serviceOptions = ServiceOptions.None)
            where TService : class
            where TImplementation : class, TService
        {
            return serviceCollection.AddSingleton(typeof(TService), typeof(TImplementation), serviceOptions);
        }

        /// <summary>   Adds a singleton. </summary>
        ///
        /// <param name="serviceCollection">    The service collection. </param>
        /// <param name="targetTypeType">       Type of the instance type. </param>
        /// <param name="serviceOptions">      Provider of options. </param>
        ///
        /// <returns>   An IServiceCollection. </returns>
        public static IServiceCollection AddSingleton(this IServiceCollection serviceCollection, Type targetTypeType, ServiceOptions serviceOptions = ServiceOptions.None)
        {
            return serviceCollection.AddSingleton(targetTypeType, targetTypeType, serviceOptions);
        }

        /// <summary>   Adds a singleton. </summary>
        ///
        /// <typeparam name="TService"> Type of the requested service. </typeparam>
        ///
        /// <param name="serviceCollection">    The service collection. </param>
        /// <param name="serviceOptions">      Provider of options. </param>
        ///
        /// <returns>   An IServiceCollection. </returns>
        public static IServiceCollection AddSingleton<TService>(this IServiceCollection serviceCollection, ServiceOptions serviceOptions = ServiceOptions.None)
            where TService : class
        {
            return serviceCollection.AddSingleton(typeof(TService), serviceOptions);
        }

        public static IServiceCollection AddSingleton<TService>(this IServiceCollection serviceCollection, Func<IServiceProvider, TService> implementationFactory, ServiceOptions serviceOptions = ServiceOptions.None)
            where TService : class
        {
            return serviceCollection.AddSingleton(typeof(TService), c => implementationFactory(c), serviceOptions);
        }

        public static IServiceCollection AddSingleton<TService, TImplementation>(this IServiceCollection serviceCollection, Func<IServiceProvider, TImplementation> implementationFactory, ServiceOptions serviceOptions = ServiceOptions.None)
            where TService : class
            where TImplementation : class, TService
        {
            return serviceCollection.AddSingleton(typeof(TService), c => implementationFactory(c), serviceOptions);
        }

        /// <summary>   Adds a singleton of an instance. </summary>
        ///
        /// <param name="serviceCollection">    The service collection. </param>
        /// <param name="targetType">           Type of the service to register and the implementation to use will be an instance of this type. </param>
        /// <param name="singletonInstance">    The singleton instance. </param>
        ///
        /// <returns>
        ///     An IServiceCollection.
        /// </returns>
        public static IServiceCollection AddSingleton(this IServiceCollection serviceCollection, Type targetType, object singletonInstance)
        {
            // The closure returns the same object on every call. Overload choice depends on the
            // argument's static type: passing a Type value binds to the (Type, Type) overload and
            // registers that type for construction instead. SingletonLifetimeManager.OnDisposed
            // disposes an IDisposable value it holds, which includes this instance once stored
            // there.
            return serviceCollection.Add(targetType, c => singletonInstance, SingletonLifetimeManager.Factory, ServiceOptions.None);
        }

        /// <summary>
        ///     Adds a singleton instance.
        /// </summary>
        ///
        /// <typeparam name="TService">         Type of the service. </typeparam>
        /// <param name="serviceCollection">            The service collection. </param>
        /// <param name="singletonInstance">    The singleton instance. </param>
        ///
        /// <returns>
        ///     An IServiceCollection.
        /// </returns>
        public static IServiceCollection AddSingleton<TService>(this IServiceCollection serviceCollection, TService singletonInstance)
            where TService : class
        {
            return serviceCollection.AddSingleton(typeof(TService), singletonInstance);
        }

        /// <summary>
        ///     Registers the unregistered TService type to be resolved as per TProxy when requested.  When the TProxy is requested from the Resolver
        ///     directly, it will return TService.  This way, you can register and share services via configuration and plugins, that you would normally
        ///     not have access to or be able to register classes for.
        /// </summary>
        ///
        /// <typeparam name="TProxy">           Type of the proxy. </typeparam>
        /// <typeparam name="TTargetService">   Type of the target service. </typeparam>
        /// <param name="serviceCollection">            The service collection. </param>
        ///
        /// <returns>
        ///     An IServiceCollection.
        /// </returns>
        public static IServiceCollection AddProxy<TProxy, TTargetService>(this IServiceCollection serviceCollection)
            where TProxy : class
            where TTargetService : class, TProxy
        {
            // No implementation factory is given. The ProxyLifetimeManager built from the provider
            // answers Value by asking that provider for TTargetService on each read.
            return serviceCollection.Add(typeof(TProxy), ProxyLifetimeManager<TProxy, TTargetService>.Factory, ServiceOptions.None);
        }

        /// <summary>
        /// Candidates are static methods, public or not, on every type in every assembly loaded
        /// into the current AppDomain when this runs. Assemblies loaded later are not scanned.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000", Justification = "Using attributes, where we can't pull out the methodInfo to a local variable")]
        public static void RunConfigureServiceMethods(this IServiceCollection serviceCollection, string group = null)
        {
            // Runs lazily once the foreach starts. A null group selects every attributed method;
            // otherwise only attributes whose Group equals group under case-sensitive string
            // Equals match, so an attribute with a null Group never matches a named group.
            // SingleOrDefault throws InvalidOperationException for a method carrying more than one
            // ConfigureServicesAttribute. OrderBy is stable: lower Priority runs first, and equal
            // priorities keep discovery order.
            var configurationMethods = AppDomain.CurrentDomain
                .GetAssemblies()
                .SelectMany(assembly => assembly.GetTypes())
                .SelectMany(type => type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static), (type, method) => new { type, method })
                .Select(a => new { a.method, configureGameAttribute = a.method.GetCustomAttributes(typeof(ConfigureServicesAttribute), true).SingleOrDefault() as ConfigureServicesAttribute })
                .Where(a => a.configureGameAttribute != null && (group == null || (a.configureGameAttribute.Group != null && a.configureGameAttribute.Group.Equals(group))))
                .OrderBy(a => a.configureGameAttribute.Priority)
                .Select(a => a.method);

            // One argument array is reused for every invocation, so all methods receive the same
            // collection and see the registrations made by the methods that ran before them.
            var parameters = new object[] { serviceCollection };

            foreach (var methodInfo in configurationMethods)
            {
                var methodParameters = methodInfo.GetParameters();
                // Attributed methods with any other signature are skipped silently, such as two
                // parameters or a parameter of a different type, even one that IServiceCollection
                // converts to.
                if (methodParameters.Length == 1
                    && methodParameters[0].ParameterType == typeof(IServiceCollection))
                {
                    // The target is null because only static methods were collected. Any return
                    // value is discarded, and an exception thrown inside the method reaches the
                    // caller wrapped in TargetInvocationException.
                    methodInfo.Invoke(null, parameters);
                }
            }
        }

        /// <summary>
        /// Every descriptor registered under TService is wrapped, so two registrations both get
        /// decorated. Repeated calls nest: Decorate&lt;IFoo, D1&gt; followed by Decorate&lt;IFoo,
        /// D2&gt; produces D2 around D1 around the original.
        /// </summary>
        public static IServiceCollection Decorate<TService, TDecorator>(this IServiceCollection services)
            where TDecorator : TService
        {
            return services.DecorateDescriptors(typeof(TService), x => x.Decorate(typeof(TDecorator)));
        }

        public static IServiceCollection Decorate(this IServiceCollection services, Type serviceType, Type decoratorType)
        {
            // serviceType is checked later in DecorateDescriptors, so only decoratorType is
            // checked here.
            Guard.Argument.IsNotNull(decoratorType, nameof(decoratorType));
            return services.DecorateDescriptors(serviceType, d => d.Decorate(decoratorType));
        }

        public static IServiceCollection Decorate<TService>(this IServiceCollection services,
            Func<TService, IServiceProvider, TService> decorator)
        {
            Guard.Argument.IsNotNull(decorator, nameof(decorator));
            // The decorator receives the inner instance cast to TService together with the
            // provider that is resolving it.
            return services.DecorateDescriptors(typeof(TService), d => d.Decorate(decorator));
        }

        public static IServiceCollection Decorate<TService>(this IServiceCollection services, Func<TService, TService> decorator)
        {
            Guard.Argument.IsNotNull(decorator, nameof(decorator));
            // The wrapping lambda selects the private single-argument Decorate<TService> on
            // ServiceDescriptor, which does not pass the provider on.
            return services.DecorateDescriptors(typeof(TService), d => d.Decorate<TService>((inner) => decorator(inner)));
        }

        public static IServiceCollection Decorate(this IServiceCollection services, Type serviceType,
            Func<object, IServiceProvider, object> decorator)
        {
            Guard.Argument.IsNotNull(decorator, nameof(decorator));
            return services.DecorateDescriptors(serviceType, d => d.Decorate(decorator));
        }

        public static IServiceCollection Decorate(this IServiceCollection services, Type serviceType, Func<object, object> decorator)
        {
            Guard.Argument.IsNotNull(decorator, nameof(decorator));
            // Naming Decorate<object> explicitly selects the single-argument private overload
            // typed as object, so the cast to object inside it cannot fail.
            return services.DecorateDescriptors(serviceType, d => d.Decorate<object>((inner) => decorator(inner)));
        }

        #region Helper Methods (not intended for external use)

        /// <summary>
        /// Replaces each matching descriptor with its decorated copy at the same index, so
        /// registration order is preserved.
        /// </summary>
        private static IServiceCollection DecorateDescriptors(this IServiceCollection services, Type serviceType,
            Func<ServiceDescriptor, ServiceDescriptor> decorator)
        {
            Guard.Argument.IsNotNull(services, nameof(services));
            Guard.Argument.IsNotNull(serviceType, nameof(serviceType));

            // GetDescriptors returns a separate list, which lets the loop insert into and remove
            // from services without disturbing its own enumeration.
            foreach (var descriptor in services.GetDescriptors(serviceType))
            {
                var index = services.IndexOf(descriptor);
                // Insert comes before Remove. For [A, S1, B, S2], decorating S puts S1' at index
                // 1, giving [A, S1', S1, B, S2]; removing S1 then leaves [A, S1', B, S2], and S2
                // is found next at index 3 and handled the same way.
                services.Insert(index, decorator(descriptor));
                // ServiceDescriptor does not override Equals, so Remove uses reference equality
                // and takes out only this exact descriptor.
                services.Remove(descriptor);
            }

            return services;
        }
        
        private static IList<ServiceDescriptor> GetDescriptors(this IServiceCollection services, Type serviceType)
        {
            var descriptors = new List<ServiceDescriptor>();

            foreach (var service in services)
            {
                // Uses the same exact-type rule as IsRegistered, so base types and interfaces do
                // not match registrations of derived or implementing types.
                if (service.TargetType == serviceType)
                {
                    descriptors.Add(service);
                }
            }

            // Requires at least one match; the check's message carries the full name of the type
            // that has no registration.
            Guard.State.IsTrue(descriptors.Count > 0, $"Could not find any registered services for type '{serviceType.FullName}'.");

            return descriptors;
        }

        private static ServiceDescriptor Decorate<TService>(this ServiceDescriptor descriptor,
            Func<TService, IServiceProvider, TService> decorator)
        {
            // The closure captures the original descriptor. Each call of the new factory first
            // runs the old ImplementationFactory, casts the result to TService, then passes it
            // with the provider to the decorator. This expects the original descriptor to have an
            // ImplementationFactory.
            return descriptor.WithFactory((provider) => decorator((TService)descriptor.ImplementationFactory(provider), provider));
        }

        private static ServiceDescriptor Decorate<TService>(this ServiceDescriptor descriptor, Func<TService, TService> decorator)
        {
            // Same wrapping as above, but the decorator sees only the inner instance, not the
            // provider.
            return descriptor.WithFactory((provider) => decorator((TService)descriptor.ImplementationFactory(provider)));
        }

        private static ServiceDescriptor Decorate(this ServiceDescriptor descriptor, Type decoratorType)
        {
            // A new decorator object is created on every factory call, and the freshly built inner
            // instance goes to ActivatorUtils.CreateInstance as an extra argument.
            return descriptor.WithFactory((provider) => ActivatorUtils.CreateInstance(provider, decoratorType, descriptor.ImplementationFactory(provider)));
        }

        /// <summary>
        /// Copies TargetType, ServiceOptions and whichever lifetime form the descriptor used,
        /// replacing only the implementation factory. OnBuilt is not passed on, so the copy's
        /// OnBuilt is null.
        /// </summary>
        private static ServiceDescriptor WithFactory(this ServiceDescriptor descriptor, Func<IServiceProvider, object> factory)
        {
            // An instance-based descriptor keeps the very same LifetimeManager object, and a
            // factory-based one keeps its factory, so a decorated registration keeps its original
            // lifetime.
            if (descriptor.LifetimeManagerInstance != null)
            {
                return new ServiceDescriptor(descriptor.TargetType, factory, descriptor.LifetimeManagerInstance, descriptor.ServiceOptions);
            }

            return new ServiceDescriptor(descriptor.TargetType, factory, descriptor.LifetimeManagerFactory, descriptor.ServiceOptions);
        }
        #endregion

    }
}
