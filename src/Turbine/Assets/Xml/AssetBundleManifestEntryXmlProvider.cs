/*
 * Carries the asset info entries nested inside an asset bundle's XML element. On read, each child
 * element becomes an AssetInfoResourceDatabaseEntry, is stamped with the bundle's id, and is
 * appended to Assets. On write, Assets is optionally filtered and each entry is written as a child
 * element. The bundle entry format calls both methods from its own Populate and Write when the
 * context supplies a provider, and the manifest loader then collects Assets after the read.
 */
namespace Turbine.Assets.Xml
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using global::Turbine.ComponentModel;
    using global::Turbine.IO;
    using global::Turbine.Resources;
    using global::Turbine.Xml;

    public class AssetBundleManifestEntryXmlProvider : IAssetBundleEntryXmlProvider
    {
        /// <summary>
        /// Nothing here clears this list, so one provider instance keeps adding entries from every
        /// bundle it reads.
        /// </summary>
        public IList<AssetInfoResourceDatabaseEntry> Assets { get; set; } = new List<AssetInfoResourceDatabaseEntry>();

        public void ReadEntries(
            ISerializationContext context,
            System.Xml.XmlElement element,
            IAssetBundleMetadata assetBundle)
        {
            Guard.Argument.IsNotNull(context, nameof(context));
            Guard.Argument.IsNotNull(element, nameof(element));
            Guard.Argument.IsNotNull(assetBundle, nameof(assetBundle));

            // With no child elements the method returns before asking for an object format, so an
            // empty bundle reads even when the context has none.
            if (!element.ChildNodes.OfType<System.Xml.XmlElement>().Any())
            {
                return;
            }

            var objectFormat = context.GetRequiredService<IXmlObjectFormat>();

            foreach (var childElement in element.ChildNodes.OfType<System.Xml.XmlElement>())
            {
                var childObject = objectFormat.Read(
                    context,
                    childElement);

                Guard.State.IsNotNull(
                    childObject,
                    "Failed to read child object from element \"{0}\" while reading a resource database.",
                    childElement.LocalName);

                var entry = childObject as AssetInfoResourceDatabaseEntry;

                Guard.State.IsNotNull(
                    entry,
                    "Failed to cast a child object of type \"{0}\" to an asset info database entry while reading a resource database.",
                    childObject?.GetType());

                // A nested entry must not carry its own bundle id; it takes the enclosing bundle's
                // id, and an entry that already has a valid id is rejected rather than
                // overwritten.
                Guard.State.IsFalse(
                    entry.AssetBundleId.IsValid,
                    "An asset info entry has an asset bundle id set but the serialization context has an active asset bundle set.");

                entry.AssetBundleId = assetBundle.ResourceId;
                Assets.Add(entry);
            }
        }

        public void WriteEntries(
            ISerializationContext context,
            System.Xml.XmlElement element,
            IAssetBundleMetadata assetBundle)
        {
            Guard.Argument.IsNotNull(context, nameof(context));
            Guard.Argument.IsNotNull(element, nameof(element));
            Guard.Argument.IsNotNull(assetBundle, nameof(assetBundle));

            IEnumerable<ResourceDatabaseEntry> entries =
                Assets.Cast<ResourceDatabaseEntry>();

            // The filter is optional; without one every entry in Assets is written.
            var resourceDatabaseEntryFilter = context?.GetService<IResourceDatabaseEntryFilter>();

            if (resourceDatabaseEntryFilter != null)
            {
                entries = resourceDatabaseEntryFilter.FilterEntries(
                    context,
                    entries);
            }

            var objectFormat = context.GetRequiredService<IXmlObjectFormat>();

            // While the children are written, the optional value owner exposes assetBundle to
            // other services. The finally block resets it to null even if a write throws, so no
            // later write sees a stale bundle.
            var assetBundleMetadataValueOwner = context.GetService<IValueOwner<IAssetBundleMetadata>>();

            if (assetBundleMetadataValueOwner != null)
            {
                assetBundleMetadataValueOwner.Value = assetBundle;
            }

            try
            {
                foreach (var entry in entries)
                {
                    // Named by the object format so the reading side can map the element back to
                    // its entry type.
                    var preferredElementName = objectFormat.GetPreferredElementName(entry);

                    var childElement = element.OwnerDocument.CreateElement(preferredElementName);
                    objectFormat.Write(context, childElement, entry);
                    element.AppendChild(childElement);
                }
            }
            finally
            {
                if (assetBundleMetadataValueOwner != null)
                {
                    assetBundleMetadataValueOwner.Value = null;
                }
            }
        }
    }
}
