/*
 * Maps resource database entries to unversioned resource paths. It is the plain counterpart of the
 * cached formatter, and it does not parse paths back.
 */
namespace Turbine.Client
{
    using System;
    using Turbine.Assets;
    using Turbine.Resources;
    using Turbine.StaticResources;

    public class ClientBootstrapperResourcePathFormatter : IResourcePathFormatter
    {
        public static readonly IResourcePathFormatter Default = new ClientBootstrapperResourcePathFormatter();

        public string GetResourcePath(IResourceMetadata resourceMetadata)
        {
            if (resourceMetadata is AssetBundleResourceDatabaseEntry)
            {
                var entry = (AssetBundleResourceDatabaseEntry)resourceMetadata;
                // Bundles get the normalized id with ".unity3d", so "ui" becomes "ui.unity3d".
                return string.Format("{0}.unity3d", entry.ResourceId.NormalizedValue);
            }
            else if (resourceMetadata is AssetInfoResourceDatabaseEntry)
            {
                var entry = (AssetInfoResourceDatabaseEntry)resourceMetadata;
                // Asset info entries keep their source path, and static resources keep their raw
                // id value.
                return string.Format("{0}", entry.SourcePath);
            }
            else if (resourceMetadata is StaticResourceDatabaseEntry)
            {
                var entry = (StaticResourceDatabaseEntry)resourceMetadata;
                return string.Format("{0}", entry.ResourceId.Value);
            }
            else
            {
                // Any other metadata type yields null.
                return null;
            }
        }

        public bool TryParseResourcePath(string path, out IResourceMetadata resourceMetadata)
        {
            // Every call to parse a path throws NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
