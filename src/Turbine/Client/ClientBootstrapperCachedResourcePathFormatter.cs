/*
 * Maps resource database entries to versioned cache file names and parses such names back into a
 * resource id and version. GetResourcePath builds names for asset bundles, asset info entries and
 * static resources, and returns null for any other metadata. TryParseResourcePath reverses the
 * scheme by peeling off the real extension and then the version segment. A shared Default instance
 * is exposed, and the class keeps no state.
 */
namespace Turbine.Client
{
    using System;
    using System.IO;
    using Turbine.Assets;
    using Turbine.Resources;
    using Turbine.StaticResources;

    public class ClientBootstrapperCachedResourcePathFormatter : IResourcePathFormatter
    {
        public static readonly IResourcePathFormatter Default = new ClientBootstrapperCachedResourcePathFormatter();

        public string GetResourcePath(IResourceMetadata resourceMetadata)
        {
            if (resourceMetadata is AssetBundleResourceDatabaseEntry)
            {
                var entry = (AssetBundleResourceDatabaseEntry)resourceMetadata;
                // The version sits between the normalized id and the bundle extension, so id "ui"
                // with version 7 gives "ui.7.unity3d".
                return string.Format("{0}.{1}.unity3d", entry.ResourceId.NormalizedValue, entry.Version);
            }
            else if (resourceMetadata is AssetInfoResourceDatabaseEntry)
            {
                var entry = (AssetInfoResourceDatabaseEntry)resourceMetadata;
                var extension = Path.GetExtension(entry.SourcePath);
                var filename = string.Format("{0}{1}", entry.Version, extension);
                // Path.ChangeExtension adds the dot itself, so source path "Textures/a.png" with
                // version 3 gives "Textures/a.3.png".
                return Path.ChangeExtension(entry.SourcePath, filename);
            }
            else if (resourceMetadata is StaticResourceDatabaseEntry)
            {
                var entry = (StaticResourceDatabaseEntry)resourceMetadata;
                var extension = Path.GetExtension(entry.ResourceId.Value);
                var filename = string.Format("{0}{1}", entry.Version, extension);
                return Path.ChangeExtension(entry.ResourceId.Value, filename);
            }
            else
            {
                // Metadata of any other type has no cached path, and callers receive null.
                return null;
            }
        }

        public bool TryParseResourcePath(string path, out IResourceMetadata resourceMetadata)
        {
            // A path with no extension cannot hold a version segment, so parsing fails straight
            // away.
            var resourcePathExtension = Path.GetExtension(path);
            if (resourcePathExtension.Length == 0)
            {
                resourceMetadata = null;
                return false;
            }

            // GetFileNameWithoutExtension also drops the directory, so only the file name is
            // parsed from here on.
            path = Path.GetFileNameWithoutExtension(path);
            string versionString = Path.GetExtension(path);
            if (versionString.Length == 0)
            {
                resourceMetadata = null;
                return false;
            }

            string remainingPath = Path.GetFileNameWithoutExtension(path);
            // The leading dot is removed, and uint.TryParse rejects non-digit text and values
            // above uint.MaxValue.
            versionString = versionString.Substring(1);
            uint version = 0;
            if (!uint.TryParse(versionString, out version))
            {
                resourceMetadata = null;
                return false;
            }

            //If this isn't a unity3d bundle, restore the original file extension after the version
            if (!resourcePathExtension.Equals(".unity3d"))
            {
                remainingPath = remainingPath + resourcePathExtension;
            }

            // Tracing "a.3.png": extension ".png", stripped name "a.3", version 3, base "a", with
            // ".png" added back, giving id "a.png". "ui.7.unity3d" gives id "ui".
            resourceMetadata = new ResourceMetadata((ResourceId)remainingPath, version);
            return true;
        }
    }
}
