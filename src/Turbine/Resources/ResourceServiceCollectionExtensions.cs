using System;
using Turbine.DependencyInjection;

namespace Turbine.Resources
{
    /// <summary>
    /// Provides extensions to configure the resources subsystem.
    /// </summary>
    public static class ResourceServiceCollectionExtensions
    {
        /// <summary>
        /// Adds the <see cref="ResourceDatabase"/> singleton to the container.
        /// </summary>
        public static IServiceCollection AddResourceDatabase(this IServiceCollection serviceCollection)
        {
            return serviceCollection
                .AddSingleton<IResourceDatabase, ResourceDatabase>();
        }

        /// <summary>
        /// Adds the <see cref="ResourceDatabase"/> singleton as both <see cref="IResourceDatabase"/> and <see cref="IEditableResourceDatabase"/> to the container.
        /// </summary>
        public static IServiceCollection AddEditableResourceDatabase(this IServiceCollection serviceCollection)
        {
            // One shared instance backs both interfaces, so edits show through IResourceDatabase.
            return serviceCollection
                .AddSingleton<IEditableResourceDatabase>(new ResourceDatabase(null))
                .AddSingleton<IResourceDatabase>(sp => sp.GetService<IEditableResourceDatabase>());
        }

        /// <summary>
        /// Adds binary formatters for persisting the resource database to the container.
        /// </summary>
        public static IServiceCollection AddResourceDatabaseBinaryFormatters(this IServiceCollection serviceCollection)
        {
            return serviceCollection
                .AddSingleton<IO.IBinaryObjectFormat<ResourceDatabaseEntry>, ResourceDatabaseEntryBinaryFormat>()
                .AddSingleton<IO.IBinaryObjectFormat<IResourceDatabase>, ResourceDatabaseBinaryFormat>();
        }

        /// <summary>
        /// Adds the <see cref="ResourceManager"/> singleton to the container.
        /// </summary>
        public static IServiceCollection AddResourceManager(this IServiceCollection serviceCollection)
        {
            return serviceCollection
                .AddSingleton<IResourceManager, ResourceManager>();
        }

        /// <summary>
        /// Adds the <see cref="ResourceManager"/> singleton to the container, and configures it.
        /// </summary>
        public static IServiceCollection AddResourceManager(this IServiceCollection serviceCollection, Action<ResourceManagerOptions> configure)
        {
            return AddResourceManager(serviceCollection, (sp, options) => configure(options));
        }

        /// <summary>
        /// Adds the <see cref="ResourceManager"/> singleton to the container, and configures it.
        /// </summary>
        public static IServiceCollection AddResourceManager(this IServiceCollection serviceCollection, Action<IServiceProvider, ResourceManagerOptions> configure)
        {
            return serviceCollection
                .Configure(configure)
                .AddSingleton(sp => sp.GetService<ResourceManagerOptions>().ResourceProvider)
                .AddSingleton<IResourceManager, ResourceManager>();
                
        }

        /// <summary>
        /// Adds the <see cref="ResourceResidencyManager"/> singleton to the container, and configures it.
        /// </summary>
        public static IServiceCollection AddResourceResidencyManager(this IServiceCollection serviceCollection, Action<ResourceResidencyManagerOptions> configure)
        {
            return AddResourceResidencyManager(serviceCollection, (sp, options) => configure(options));
        }

        /// <summary>
        /// Adds the <see cref="ResourceResidencyManager"/> singleton to the container, and configures it.
        /// </summary>
        public static IServiceCollection AddResourceResidencyManager(this IServiceCollection serviceCollection, Action<IServiceProvider, ResourceResidencyManagerOptions> configure)
        {
            // Options are registered through Configure so the manager can receive them.
            return serviceCollection
                .Configure(configure)
                .AddSingleton<IResourceResidencyManager, ResourceResidencyManager>();
        }
    }
}
