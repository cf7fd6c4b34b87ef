/*
 * XML format for an asset bundle entry in a resource database. It adds the Crc, Size, Hash,
 * Dependencies and Groups attributes to the shared asset entry fields, and it also accepts older
 * attribute names on read. When the context supplies an IAssetBundleEntryXmlProvider, the bundle's
 * child elements are handed to it, so asset entries are read and written inside the bundle
 * element. The explicit interface members only cast or forward to the base, which lets the type
 * serve as a typed IXmlObjectFormat<AssetBundleResourceDatabaseEntry>.
 */
namespace Turbine.Assets.Xml
{
    using System;
    using System.IO;
    using System.Xml;
    using global::Turbine.DependencyInjection;
    using global::Turbine.IO;
    using global::Turbine.Resources;
    using global::Turbine.Xml;

    public class AssetBundleResourceDatabaseEntryXmlFormat :
        AssetResourceDatabaseEntryXmlFormat<AssetBundleResourceDatabaseEntry>,
        IXmlObjectFormat<AssetBundleResourceDatabaseEntry>
    {
        public AssetBundleResourceDatabaseEntryXmlFormat(Action<IServiceCollection> configureServices = null)
            : base(
                configureServices)
        {
        }

        public AssetBundleResourceDatabaseEntryXmlFormat(
            Action<IServiceCollection> configureReaderServices,
            Action<IServiceCollection> configureWriterServices)
            : base(
                configureReaderServices,
                configureWriterServices)
        {
        }

        /// <summary>
        /// The element name is the same for every instance.
        /// </summary>
        public override string GetPreferredElementName(
            object instance)
        {
            return "AssetBundle";
        }

        protected override void Populate(
            ISerializationContext context,
            System.Xml.XmlElement element,
            AssetBundleResourceDatabaseEntry instance)
        {
            // The base fills the common fields first, so the legacy fallbacks below act only when
            // it left ResourceId invalid or SourcePath empty.
            base.Populate(context, element, instance);

            const string LegacyIdAttribute = "Name";

            const string LegacySourcePathAttribute = "Source";

            const string CrcAttribute = "Crc";

            const string CrcAlternateAttribute = "UnityCRC";

            const string HashAttribute = "Hash";

            const string SizeAttribute = "Size";

            const string DependenciesAttribute = "Dependencies";

            const string GroupsAttribute = "Groups";

            // Older documents carry the id in Name and the path in Source. These are consulted
            // only when the newer attributes produced nothing.
            if (!instance.ResourceId.IsValid)
            {
                var idString = element.GetAttribute(LegacyIdAttribute);
                instance.ResourceId = ResourceId.Create(idString);
            }

            if (string.IsNullOrEmpty(instance.SourcePath))
            {
                instance.SourcePath = element.GetAttribute(LegacySourcePathAttribute);
            }

            // Crc is preferred, with UnityCRC used when Crc is not set.
            var crcText = GetFirstSetAttribute(
                    element,
                    CrcAttribute,
                    CrcAlternateAttribute);

            // A missing or empty crc becomes 0, while non-empty text that does not parse throws.
            // For example "123" gives 123, but "abc", "-1" and "4294967296" (one past
            // uint.MaxValue) all throw FormatException.
            var hasParsedCrc = uint.TryParse(crcText, out var valueCrc);
            var isCrcNullOrEmpty = string.IsNullOrEmpty(crcText);

            if (!isCrcNullOrEmpty && !hasParsedCrc)
            {
                throw new FormatException(
                    $"Failed to parse crc for resource \"{instance.ResourceId}\". Unexpected value \"{crcText}\".");
            }

            instance.Crc = hasParsedCrc ? valueCrc : default;

            // Size follows the same rule as a long: absent means 0, unparsable text throws.
            var sizeText = element.GetAttribute(SizeAttribute);
            var hasParsed = long.TryParse(sizeText, out var valueSize);
            var isNullOrEmpty = string.IsNullOrEmpty(sizeText);

            if (!isNullOrEmpty && !hasParsed)
            {
                throw new FormatException(
                    $"Failed to parse size for resource \"{instance.ResourceId}\". Unexpected value \"{sizeText}\".");
            }

            instance.Size = hasParsed ? valueSize : default;

            // XmlElement.GetAttribute returns an empty string for a missing attribute, so Hash is
            // never null after a read.
            instance.Hash = element.GetAttribute(HashAttribute);

            instance.Dependencies = GetResourceIdList(element, DependenciesAttribute);

            instance.Groups = GetResourceIdList(element, GroupsAttribute);

            // Nested entries are read last, once ResourceId has its final value, because the
            // provider stamps each asset with this bundle's id.
            var assetBundleEntryXmlReader = context.GetService<IAssetBundleEntryXmlProvider>();

            if (assetBundleEntryXmlReader != null)
            {
                assetBundleEntryXmlReader.ReadEntries(
                    context,
                    element,
                    instance);
            }
        }

        /// <summary>
        /// Only the current attribute names are written; Name, Source and UnityCRC are never
        /// produced. A missing Crc or Size reads back as 0, which matches the default passed below.
        /// </summary>
        protected override void Write(ISerializationContext context, XmlElement element, AssetBundleResourceDatabaseEntry instance)
        {
            const string CrcAttribute = "Crc";

            const string SizeAttribute = "Size";

            const string HashAttribute = "Hash";

            const string DependenciesAttribute = "Dependencies";

            const string GroupsAttribute = "Groups";

            base.Write(context, element, instance);

            element.SetNonDefaultAttribute(CrcAttribute, instance.Crc, default(uint));
            element.SetNonDefaultAttribute(SizeAttribute, instance.Size, default(long));
            element.SetNonDefaultAttribute(HashAttribute, instance.Hash, default(string));

            WriteResourceIdList(element, DependenciesAttribute, instance.Dependencies);

            WriteResourceIdList(element, GroupsAttribute, instance.Groups);

            // Nested entries are written after the bundle's own attributes, as children of the
            // same element.
            var assetBundleEntryXmlProvider = context.GetService<IAssetBundleEntryXmlProvider>();

            if (assetBundleEntryXmlProvider != null)
            {
                assetBundleEntryXmlProvider.WriteEntries(
                    context,
                    element,
                    instance);
            }
        }

        /// <summary>
        /// These casts assume the base read produces an AssetBundleResourceDatabaseEntry for this
        /// format.
        /// </summary>
        AssetBundleResourceDatabaseEntry IXmlObjectReader<AssetBundleResourceDatabaseEntry>.Read(ISerializationContext context, XmlElement element)
        {
            return (AssetBundleResourceDatabaseEntry)base.Read(context, element);
        }

        AssetBundleResourceDatabaseEntry IObjectReader<AssetBundleResourceDatabaseEntry>.Read(ISerializationContext context, Stream stream)
        {
            return (AssetBundleResourceDatabaseEntry)base.Read(context, stream);
        }

        /// <summary>
        /// This forwards to the protected override above, so the typed interface writes the bundle
        /// attributes and nested entries as well.
        /// </summary>
        void IXmlObjectWriter<AssetBundleResourceDatabaseEntry>.Write(
            ISerializationContext context,
            XmlElement element,
            AssetBundleResourceDatabaseEntry instance)
        {
            Write(context, element, instance);
        }

        void IObjectWriter<AssetBundleResourceDatabaseEntry>.Write(
            ISerializationContext context,
            Stream stream,
            AssetBundleResourceDatabaseEntry instance)
        {
            base.Write(context, stream, instance);
        }
    }
}
