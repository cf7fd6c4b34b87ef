/*
 * Acts as the lifetime manager for a proxy registration. It holds no value: each read of Value
 * asks the provider given at construction for TTargetService, and assignments are ignored. Factory
 * has the lifetime-factory signature so that AddProxy can pass it as a method group.
 */
namespace Turbine.DependencyInjection
{
    using System;

    public class ProxyLifetimeManager<TProxy, TTargetService> : LifetimeManager 
        where TProxy : class
        where TTargetService : class, TProxy
    {
        public IServiceProvider ServiceProvider { get; }

        public ProxyLifetimeManager(IServiceProvider serviceProvider)
        {
            Guard.Argument.IsNotNull(serviceProvider, nameof(serviceProvider));

            this.ServiceProvider = serviceProvider;
        }

        public static LifetimeManager Factory(IServiceProvider serviceProvider)
        {
            return new ProxyLifetimeManager<TProxy, TTargetService>(serviceProvider);
        }

        public override object Value 
        {
            get
            {
                return this.ServiceProvider.GetService<TTargetService>();
            }
            set
            {
            }
        }
    }
}
