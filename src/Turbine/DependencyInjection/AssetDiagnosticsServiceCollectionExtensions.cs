/*
 * Adds asset-loading tracking to a service collection. The generic method makes sure the bundle
 * loader, bundle unloader, asset loader and bundle manager are registered, adds the tracker type
 * as a singleton, then wraps each of those services in its tracking decorator. The two non-generic
 * methods only pick which tracker type to use.
 */
using Turbine.Assets;
using Turbine.Assets.Diagnostics;

namespace Turbine.DependencyInjection
{
    /// <summary>
    /// Registers a tracker and wraps the four asset services so their calls pass through it.
    /// </summary>
    public static class AssetDiagnosticsServiceCollectionExtensions
    {
        /// <summary>
        /// T can be AssetLoadingTracker or any subclass of it, and is registered as the
        /// IAssetLoadingTracker implementation.
        /// </summary>
        public static IServiceCollection AddAssetLoadingTracker<T>(this IServiceCollection serviceCollection) where T : AssetLoadingTracker
        {
            Guard.Argument.IsNotNull(serviceCollection, "serviceCollection");

            // Each service is registered first if absent, because Decorate below needs an existing
            // registration to wrap.
            if (!serviceCollection.IsRegistered<IAssetBundleLoader>())
                serviceCollection.AddAssetBundleLoader();

            if (!serviceCollection.IsRegistered<IAssetBundleUnloader>())
                serviceCollection.AddAssetBundleUnloader();

            if (!serviceCollection.IsRegistered<IAssetLoader>())
                serviceCollection.AddAssetLoader();

            if (!serviceCollection.IsRegistered<IAssetBundleManager>())
                serviceCollection.AddAssetBundleManager();

            // The internal interface is resolved by casting the IAssetLoadingTracker singleton, so
            // both interfaces hand out one shared tracker instance that the decorators report to.
            return serviceCollection.AddSingleton<IAssetLoadingTracker, T>()
                                    .AddSingleton<IAssetLoadingTrackerInternal>(sp => (IAssetLoadingTrackerInternal)sp.GetRequiredService<IAssetLoadingTracker>())
                                    .Decorate<IAssetBundleLoader, TrackingAssetBundleLoader>()
                                    .Decorate<IAssetBundleUnloader, TrackingAssetBundleUnloader>()
                                    .Decorate<IAssetLoader, TrackingAssetLoader>()
                                    .Decorate<IAssetBundleManager, TrackingAssetBundleManager>();
        }

        public static IServiceCollection AddAssetLoadingTracker(this IServiceCollection serviceCollection)
        {
            return serviceCollection.AddAssetLoadingTracker<AssetLoadingTracker>();
        }

        /// <summary>
        /// Same setup as above, but with LoggingAssetLoadingTracker as the tracker type.
        /// </summary>
        public static IServiceCollection AddLoggingAssetLoadingTracker(this IServiceCollection serviceCollection)
        {
            return serviceCollection.AddAssetLoadingTracker<LoggingAssetLoadingTracker>();
        }
    }
}
