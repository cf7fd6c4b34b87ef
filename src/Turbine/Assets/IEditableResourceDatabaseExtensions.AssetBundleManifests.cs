/*
 * Loads asset bundle manifest XML files into an editable resource database. Each file is read with
 * a fresh serialization context that registers an AssetBundleManifestEntryXmlProvider. Reading the
 * manifest through AssetXmlFormats.AssetBundleManifest lets that provider collect the bundle's
 * nested asset entries. The bundle entry is then added, followed by its assets. The two bulk
 * loaders call the single-file loader once per path in order, so a failing file stops the loop and
 * leaves earlier files already added.
 */
namespace Turbine.Assets
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Turbine.Assets.Xml;
    using Turbine.DependencyInjection;
    using Turbine.IO;
    using Turbine.Resources;
    using Turbine.Xml;

    public static partial class IEditableResourceDatabaseExtensions
    {
        public static void LoadAssetBundleManifests(
            this IEditableResourceDatabase editableResourceDatabase,
            IEnumerable<string> files)
        {
            Guard.Argument.IsNotNull(editableResourceDatabase, nameof(editableResourceDatabase));

            foreach (var file in files)
            {
                LoadAssetBundleManifestFromFile(
                    editableResourceDatabase,
                    file);
            }
        }

        public static void LoadAssetBundleManifestsInDirectory(
            this IEditableResourceDatabase editableResourceDatabase,
            string path)
        {
            Guard.Argument.IsNotNull(editableResourceDatabase, nameof(editableResourceDatabase));

            // Only the top directory is searched, and only names matching *.xml are read; the
            // order is whatever Directory.GetFiles returns.
            var files = Directory.GetFiles(path, "*.xml");

            foreach (var file in files)
            {
                LoadAssetBundleManifestFromFile(
                    editableResourceDatabase,
                    file);
            }
        }

        public static void LoadAssetBundleManifestFromFile(
            this IEditableResourceDatabase editableResourceDatabase,
            string file)
        {
            Guard.Argument.IsNotNull(editableResourceDatabase, nameof(editableResourceDatabase));

            try
            {
                // A new context per file means a new provider whose Assets list starts empty, so
                // asset entries from one manifest never carry into the next.
                var context = SerializationContext.Build(
                    sc =>
                    {
                        sc.AddSingleton<IAssetBundleEntryXmlProvider, AssetBundleManifestEntryXmlProvider>();
                    });

                // The concrete type is needed to reach the Assets list filled during the read
                // below. This relies on the registration just above resolving to that class.
                var assetBundleEntryXmlReader = (AssetBundleManifestEntryXmlProvider)context.GetService<IAssetBundleEntryXmlProvider>();

                using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    var assetBundleEntry = AssetXmlFormats.AssetBundleManifest.Read(
                        context,
                        stream);
                    
                    // The bundle entry goes in before the asset entries that carry its id.
                    editableResourceDatabase.AddEntry(
                        assetBundleEntry);

                    editableResourceDatabase.AddEntries(
                        assetBundleEntryXmlReader.Assets.Cast<ResourceDatabaseEntry>(),
                        false);
                }
            }
            catch (Exception exception)
            {
                // Any failure, from opening the file to parsing or adding entries, is rethrown
                // with the file path in the message and the original as the inner exception.
                throw new Exception(
                    $"Failed to load asset bundle manifest \"{file}\": {exception.Message}", exception);
            }
        }
    }
}
