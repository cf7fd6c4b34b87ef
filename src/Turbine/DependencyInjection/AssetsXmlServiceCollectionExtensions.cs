/*
 * Registers the shared AssetXmlFormats.ResourceDatabaseWithNestedBundles instance as the singleton
 * IObjectFormat<IResourceDatabase>. Any container set up this way resolves that interface to the
 * same format object.
 */
namespace Turbine.DependencyInjection
{
    using global::Turbine.Assets.Xml;
    using global::Turbine.DependencyInjection;
    using global::Turbine.IO;
    using global::Turbine.Resources;

    public static class AssetsXmlServiceCollectionExtensions
    {
        public static IServiceCollection AddAssetResourceDatabaseXmlFormat(this IServiceCollection serviceCollection)
        {
            Guard.Argument.IsNotNull(serviceCollection, nameof(serviceCollection));

            return serviceCollection.AddSingleton<IObjectFormat<IResourceDatabase>>(
                AssetXmlFormats.ResourceDatabaseWithNestedBundles);
        }
    }
}
