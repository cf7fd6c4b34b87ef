/*
 * Builds and caches the XML formats for asset bundle manifests, resource databases and asset
 * variant filters. Each public static property creates its format on first access and passes it a
 * callback that registers services. These services map element names to types, supply a format
 * object for each type, and add resolvers that choose a format by element. The nested-bundle
 * database format also registers a provider that reads and writes each bundle's asset entries as
 * child elements. It also registers a filter that removes asset entries when no bundle metadata
 * resolves.
 */
namespace Turbine.Assets.Xml {

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using Turbine.Assets.AssetVariantFilterProperties;
    using Turbine.Assets.Xml.AssetVariantFilterProperties;
    using Turbine.ComponentModel;
    using Turbine.DependencyInjection;
    using Turbine.IO;
    using Turbine.Resources;
    using Turbine.Resources.Xml;
    using Turbine.Xml;

    public class AssetXmlFormats {

        /// <summary>
        /// Each static field is filled on the first read of its property and returned from then on,
        /// so all callers share one format instance.
        /// </summary>
        private static IObjectFormat<AssetBundleResourceDatabaseEntry> assetBundleManifest;
        private static IObjectFormat<IResourceDatabase> resourceDatabaseWithFlatFormatting;
        private static IObjectFormat<IResourceDatabase> resourceDatabaseWithNestedBundles;
        private static AssetVariantFilterXmlFormat assetVariantFilter;

        /// <summary>
        /// Registers the services shared by the manifest format and both database formats. These
        /// are the element-name map, a format object per entry type, and the by-element and
        /// resolving format services.
        /// </summary>
        private static void ConfigureCommonServices(IServiceCollection serviceCollection) {
            serviceCollection.AddXmlElementTypeResolver(elementNameMap => {
                elementNameMap["AssetBundle"] = typeof(AssetBundleResourceDatabaseEntry);
                // Both AssetInfo and Turbine.Assets.AssetInfoDBEntry map to the same entry type,
                // so elements written under either name are read the same way.
                elementNameMap["AssetInfo"] = typeof(AssetInfoResourceDatabaseEntry);
                elementNameMap["Turbine.Assets.AssetInfoDBEntry"] = typeof(AssetInfoResourceDatabaseEntry);
            });
            serviceCollection.AddXmlObjectFormatResolver(formats => {
                formats[typeof(AssetBundleResourceDatabaseEntry)] = new AssetBundleResourceDatabaseEntryXmlFormat();
                formats[typeof(AssetInfoResourceDatabaseEntry)] = new AssetInfoResourceDatabaseEntryXmlFormat();
            });
            serviceCollection.AddXmlObjectFormatByElementResolver();
            serviceCollection.AddResolvingXmlObjectFormat();
        }

        /// <summary>
        /// Gets a static instance of a format to be used when formatting <see cref="AssetBundles.AssetBundleManifest"/>
        /// object instances. A <see cref="IAssetBundleMetadata"/> instance will be needed in the service provide that
        /// will be using the returned format object instance.
        /// </summary>
        /// <value>The asset bundle manifest format.</value>
        public static IObjectFormat<AssetBundleResourceDatabaseEntry> AssetBundleManifest {
            get {
                // The manifest format adds a value owner for IAssetBundleMetadata on top of the
                // common services.
                return assetBundleManifest ?? (
                    assetBundleManifest = new AssetBundleResourceDatabaseEntryXmlFormat(serviceCollection => {
                        ConfigureCommonServices(serviceCollection);
                        serviceCollection.AddValueOwner<IAssetBundleMetadata>();
                    })
                );
            }
        }

        /// <summary>
        /// Gets a static instance of a format to be used when formatting <see cref="IResourceDatabase"/>
        /// object instances. A <see cref="IAssetBundleMetadata"/> instance may need to be provided in the service provide that
        /// will be using the returned format object instance.
        /// </summary>
        /// <returns>The resource database with flat formatting.</returns>
        public static IObjectFormat<IResourceDatabase> ResourceDatabaseWithFlatFormatting {
            get {
                // Flat formatting registers only the common services. It has no bundle-entry
                // provider and no entry filter.
                return resourceDatabaseWithFlatFormatting ?? (
                    resourceDatabaseWithFlatFormatting = new ResourceDatabaseXmlFormat(ConfigureCommonServices)
                );
            }
        }

        /// <summary>
        /// Gets a static instance of a format to be used when formatting <see cref="IResourceDatabase"/>
        /// object instances where database entries include asset bundles, each with it's own nested asset database.
        /// A <see cref="IAssetBundleMetadata"/> instance may need to be provided in the service provide that
        /// will be using the returned format object instance.
        /// </summary>
        /// <returns>The resource database with nested bundles.</returns>
        public static IObjectFormat<IResourceDatabase> ResourceDatabaseWithNestedBundles {
            get {
                return resourceDatabaseWithNestedBundles ?? (
                    resourceDatabaseWithNestedBundles = new ResourceDatabaseXmlFormat(serviceCollection => {
                        ConfigureCommonServices(serviceCollection);
                        // These two registrations are what nest bundles. The provider reads and
                        // writes each bundle's asset entries inside the bundle element, and
                        // WriteEntries applies the filter.
                        serviceCollection.AddSingleton<IAssetBundleEntryXmlProvider, ResourceDatabaseAssetBundleEntryXmlProvider>();
                        serviceCollection.AddSingleton<IResourceDatabaseEntryFilter, ResourceDatabaseAssetInfoEntryFilter>();
                        serviceCollection.AddValueOwner<IAssetBundleMetadata>();
                    })
                );
            }
        }

        /// <summary>
        /// Gets a static instance of a format to be used when formatting <see cref="AssetVariantFilter"/>.
        /// </summary>
        /// <value>The asset variant filter.</value>
        public static AssetVariantFilterXmlFormat AssetVariantFilter {
            get {
                // The variant filter format uses its own service set rather than the common one.
                // Each filter property type is mapped from both its short and its fully qualified
                // element name, and each gets its own format object.
                return assetVariantFilter ?? (
                    assetVariantFilter = new AssetVariantFilterXmlFormat(serviceCollection => {
                        serviceCollection.AddXmlElementTypeResolver(elementNameMap => {
                            elementNameMap["AspectRatioAssetVariantFilterProperty"] = typeof(AspectRatioAssetVariantFilterProperty);
                            elementNameMap["IntegerMetricAssetVariantFilterProperty"] = typeof(IntegerMetricAssetVariantFilterProperty);
                            elementNameMap["PixelDensityAssetVariantFilterProperty"] = typeof(PixelDensityAssetVariantFilterProperty);
                            elementNameMap["Turbine.Assets.AssetVariantFilterProperties.AspectRatioAssetVariantFilterProperty"] = typeof(AspectRatioAssetVariantFilterProperty);
                            elementNameMap["Turbine.Assets.AssetVariantFilterProperties.IntegerMetricAssetVariantFilterProperty"] = typeof(IntegerMetricAssetVariantFilterProperty);
                            elementNameMap["Turbine.Assets.AssetVariantFilterProperties.PixelDensityAssetVariantFilterProperty"] = typeof(PixelDensityAssetVariantFilterProperty);
                        });
                        serviceCollection.AddXmlObjectFormatResolver(formats => {
                            formats[typeof(AspectRatioAssetVariantFilterProperty)] = new AspectRatioAssetVariantFilterPropertyXmlFormat();
                            formats[typeof(IntegerMetricAssetVariantFilterProperty)] = new IntegerMetricAssetVariantFilterPropertyXmlFormat();
                            formats[typeof(PixelDensityAssetVariantFilterProperty)] = new PixelDensityAssetVariantFilterPropertyXmlFormat();
                        });
                        serviceCollection.AddXmlObjectFormatByElementResolver();
                        serviceCollection.AddResolvingXmlObjectFormat();
                    })
                );
            }
        }

        /// <summary>
        /// Moves a bundle's asset info entries between the resource database and the child elements
        /// of that bundle's XML element.
        /// </summary>
        private class ResourceDatabaseAssetBundleEntryXmlProvider : IAssetBundleEntryXmlProvider {

            public void ReadEntries(ISerializationContext context, XmlElement element, IAssetBundleMetadata assetBundle) {
                Guard.Argument.IsNotNull(context, "context");
                Guard.Argument.IsNotNull(element, "element");
                Guard.Argument.IsNotNull(assetBundle, "assetBundle");

                // An element with no child elements returns before any service is resolved. In
                // that case the context needs neither an editable database nor a formatter.
                if (!element.ChildNodes.OfType<XmlElement>().Any()) {
                    return;
                }
                var resourceDatabase = context.GetRequiredService<IEditableResourceDatabase>();
                var formatter = context.GetRequiredService<IXmlObjectFormat>();

                foreach (var childElement in element.ChildNodes.OfType<XmlElement>()) {
                    // The resolving formatter chooses the type from the child's element name. A
                    // null result, or any type other than AssetInfoResourceDatabaseEntry, throws.
                    var childEntry = formatter.Read(context, childElement);

                    Guard.State.IsNotNull(childEntry, "Failed to read child object from element \"{0}\" while reading a resource database.", childElement.LocalName);
                    var assetInfoEntry = childEntry as AssetInfoResourceDatabaseEntry;
                    Guard.State.IsNotNull(assetInfoEntry, "Failed to cast a child object of type \"{0}\" to an asset info database entry while reading a resource database.", childEntry?.GetType());
                    // A child entry must not already hold a valid bundle id, because it takes the
                    // enclosing bundle's id just below.
                    Guard.State.IsFalse(assetInfoEntry.AssetBundleId.IsValid, "An asset info entry has an asset bundle id set but the serialization context has an active asset bundle set.");

                    assetInfoEntry.AssetBundleId = assetBundle.ResourceId; // The serialization context may not have this correct, so set it manually
                    resourceDatabase.AddEntry(assetInfoEntry);
                }
            }

            public void WriteEntries(ISerializationContext context, XmlElement element, IAssetBundleMetadata assetBundle) {
                Guard.Argument.IsNotNull(context, "context");
                Guard.Argument.IsNotNull(element, "element");
                Guard.Argument.IsNotNull(assetBundle, "assetBundle");

                // WriteEntries requires a resource database, a formatter and a value owner for
                // IAssetBundleMetadata from the context, and it assigns the bundle to that owner.
                var resourceDatabase = context.GetRequiredService<IResourceDatabase>();
                var formatter = context.GetRequiredService<IXmlObjectFormat>();
                var assetBundleExporter = context.GetRequiredService<IValueOwner<IAssetBundleMetadata>>();
                assetBundleExporter.Value = assetBundle;
                // Selects only the asset info entries whose bundle id equals this bundle's id.
                // Casting them to the base entry type lets the filter's signature accept them. The
                // query runs lazily, as the loop below enumerates it.
                var resourceDatabaseEntries = resourceDatabase.GetEntries<AssetInfoResourceDatabaseEntry>().
                    Where(ai => ai.AssetBundleId == assetBundle.ResourceId).Cast<ResourceDatabaseEntry>();
                // The filter is optional. When none is registered, every matching entry is
                // written.
                var resourceDatabaseFilter = context?.GetService<IResourceDatabaseEntryFilter>();

                if (resourceDatabaseFilter != null) {
                    resourceDatabaseEntries = resourceDatabaseFilter.FilterEntries(context, resourceDatabaseEntries);
                }

                foreach (var resourceDatabaseEntry in resourceDatabaseEntries) {
                    // Each entry becomes a child element, named by the formatter's preferred name,
                    // which is filled before it is appended to the bundle element.
                    var entryName = formatter.GetPreferredElementName(resourceDatabaseEntry);
                    var childElement = element.OwnerDocument.CreateElement(entryName);
                    formatter.Write(context, childElement, resourceDatabaseEntry);
                    element.AppendChild(childElement);
                }
                assetBundleExporter.Value = assetBundle;
            }
        }

        /// <summary>
        /// Passes database entries through unchanged when bundle metadata is available from the
        /// provider, and otherwise removes the asset info entries.
        /// </summary>
        private class ResourceDatabaseAssetInfoEntryFilter : IResourceDatabaseEntryFilter {

            public IEnumerable<ResourceDatabaseEntry> FilterEntries(IServiceProvider serviceProvider, IEnumerable<ResourceDatabaseEntry> source) {
                // When IAssetBundleMetadata does not resolve, each AssetInfoResourceDatabaseEntry
                // is dropped and entries of other types remain.
                return serviceProvider.GetService<IAssetBundleMetadata>() != null ? source : source.Where(a => !(a is AssetInfoResourceDatabaseEntry));
            }

        }

    }

}
