/*
 * Extension methods that register the asset bundling services in an IServiceCollection. Each
 * method checks the collection argument and then adds one singleton. The methods return the
 * collection, so calls can be chained. AddAssetBundleManager also supplies the manager's options,
 * either through a configure callback or as the default options instance.
 */
namespace Turbine.DependencyInjection
{
    using Turbine.Assets;
    using Turbine.IO;
    using Turbine.Resources;

    public static class AssetBundlingServiceCollectionExtensions
    {
        public static IServiceCollection AddAssetResourceDatabaseBinaryFormat(this IServiceCollection serviceCollection)
        {
            Guard.Argument.IsNotNull(serviceCollection, "serviceCollection");

            // A single existing format instance is registered, so no new instance is created on
            // resolve.
            return serviceCollection.AddSingleton<IObjectFormat<IResourceDatabase>>(AssetBinaryFormats.ResourceDatabase);
        }

        public static IServiceCollection AddAssetBundleLoader(this IServiceCollection serviceCollection)
        {
            Guard.Argument.IsNotNull(serviceCollection, "serviceCollection");

            // The loader, unloader, asset loader and manager are all registered as interface and
            // implementation pairs, each with a singleton lifetime.
            return serviceCollection.AddSingleton<IAssetBundleLoader, AssetBundleLoader>();
        }

        public static IServiceCollection AddAssetBundleUnloader(this IServiceCollection serviceCollection)
        {
            Guard.Argument.IsNotNull(serviceCollection, "serviceCollection");

            return serviceCollection.AddSingleton<IAssetBundleUnloader, AssetBundleUnloader>();
        }

        public static IServiceCollection AddAssetLoader(this IServiceCollection serviceCollection)
        {
            Guard.Argument.IsNotNull(serviceCollection, "serviceCollection");

            return serviceCollection.AddSingleton<IAssetLoader, AssetLoader>();
        }

        public static IServiceCollection AddAssetBundleManager(
            this IServiceCollection serviceCollection, 
            System.Action<AssetBundleManagerOptions> configure = null)
        {
            Guard.Argument.IsNotNull(serviceCollection, "serviceCollection");

            // When a configure callback is given, the options go through Configure. Otherwise the
            // default options instance is registered directly. Either way, options are supplied
            // before the manager is added.
            if (configure != null)
            {
                serviceCollection.Configure(configure);
            }
            else
            {
                serviceCollection.AddSingleton(AssetBundleManagerOptions.Default);
            }

            return serviceCollection.AddSingleton<IAssetBundleManager, AssetBundleManager>();
        }
    }
}
