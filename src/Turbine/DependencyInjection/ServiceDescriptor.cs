/*
 * Describes one registration: the service type it answers for, its options, an optional
 * implementation factory, an optional OnBuilt callback, and a lifetime given either as a
 * LifetimeManager factory or as a single LifetimeManager instance. The constructors guarantee that
 * exactly one of LifetimeManagerFactory and LifetimeManagerInstance is set. The factory-taking
 * constructors chain to the lifetime-only ones and then also require an ImplementationFactory. All
 * members are get-only, so changing a registration means building a new descriptor.
 */
namespace Turbine.DependencyInjection
{
    using System;

    public class ServiceDescriptor
    {
        public Type TargetType { get; }

        public ServiceOptions ServiceOptions { get; }
        /// <summary>
        /// True whenever the AutoResolve flag is present, including when it is combined with other
        /// flags.
        /// </summary>
        public bool IsAutoResolve => this.ServiceOptions.HasFlag(ServiceOptions.AutoResolve);

        public Func<IServiceProvider, object> ImplementationFactory { get; }
        public Func<IServiceProvider, LifetimeManager> LifetimeManagerFactory { get; }

        /// <summary>
        /// Null whenever LifetimeManagerFactory is set, and the other way round; WithFactory
        /// branches on which of the two is non-null.
        /// </summary>
        public LifetimeManager LifetimeManagerInstance { get; }

        public Action<IServiceProvider, object> OnBuilt { get; }

        public ServiceDescriptor(Type targetType, Func<IServiceProvider, LifetimeManager> lifetimeManagerFactory, ServiceOptions serviceOptions = ServiceOptions.None, Action<IServiceProvider, object> onBuilt = null)
        {
            Guard.Argument.IsNotNull(targetType, nameof(targetType));
            Guard.Argument.IsNotNull(lifetimeManagerFactory, nameof(lifetimeManagerFactory));

            this.TargetType = targetType;
            this.LifetimeManagerFactory = lifetimeManagerFactory;
            this.ServiceOptions = serviceOptions;
            this.OnBuilt = onBuilt;
        }

        public ServiceDescriptor(Type targetType, LifetimeManager lifetimeManagerInstance, ServiceOptions serviceOptions = ServiceOptions.None, Action<IServiceProvider, object> onBuilt = null)
        {
            Guard.Argument.IsNotNull(targetType, nameof(targetType));
            Guard.Argument.IsNotNull(lifetimeManagerInstance, nameof(lifetimeManagerInstance));

            this.TargetType = targetType;
            this.LifetimeManagerInstance = lifetimeManagerInstance;
            this.ServiceOptions = serviceOptions;
            this.OnBuilt = onBuilt;
        }

        /// <summary>
        /// The chained constructor's checks run first, so a null targetType or
        /// lifetimeManagerFactory is reported before a null implementationFactory.
        /// </summary>
        public ServiceDescriptor(Type targetType, Func<IServiceProvider, object> implementationFactory,  Func<IServiceProvider, LifetimeManager> lifetimeManagerFactory, ServiceOptions serviceOptions = ServiceOptions.None, Action<IServiceProvider, object> onBuilt = null)
            : this(targetType, lifetimeManagerFactory, serviceOptions, onBuilt)
        {
            Guard.Argument.IsNotNull(implementationFactory, nameof(implementationFactory));

            this.ImplementationFactory = implementationFactory;
        }

        public ServiceDescriptor(Type targetType, Func<IServiceProvider, object> implementationFactory, LifetimeManager lifetimeManagerInstance, ServiceOptions serviceOptions = ServiceOptions.None, Action<IServiceProvider, object> onBuilt = null)
            : this(targetType, lifetimeManagerInstance, serviceOptions, onBuilt)
        {
            Guard.Argument.IsNotNull(implementationFactory, nameof(implementationFactory));

            this.ImplementationFactory = implementationFactory;
        }

        public override string ToString()
        {
            return $"Service: {this.TargetType}";
        }
    }
}
