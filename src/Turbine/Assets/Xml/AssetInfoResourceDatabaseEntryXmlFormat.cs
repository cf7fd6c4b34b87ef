/*
 * Reads and writes asset info entries as AssetInfo elements, adding the owning bundle's id to the
 * shared asset fields. When the context provides IAssetBundleMetadata, the id comes from that
 * service and is not written. Otherwise it is read from and written to the AssetBundleId
 * attribute.
 */
namespace Turbine.Assets.Xml
{
    using System.Xml;
    using global::Turbine.IO;
    using global::Turbine.Resources;
    using global::Turbine.Xml;

    public class AssetInfoResourceDatabaseEntryXmlFormat :
        AssetResourceDatabaseEntryXmlFormat<AssetInfoResourceDatabaseEntry>
    {
        /// <summary>
        /// No extra services are configured for this format.
        /// </summary>
        public AssetInfoResourceDatabaseEntryXmlFormat()
            : base(null)
        {
        }

        public override string GetPreferredElementName(
            object instance)
        {
            return "AssetInfo";
        }

        protected override void Populate(ISerializationContext context, XmlElement element, AssetInfoResourceDatabaseEntry instance)
        {
            const string AssetBundleIdAttribute = "AssetBundleId";

            base.Populate(context, element, instance);

            var assetBundleMetadata = context?.GetService<IAssetBundleMetadata>();

            // If the context has bundle metadata, its id wins even when the element has an
            // AssetBundleId attribute. Without metadata the id is created from the attribute text,
            // which is an empty string when the attribute is absent.
            instance.AssetBundleId = assetBundleMetadata?.ResourceId
                ?? ResourceId.Create(
                    element.GetAttribute(AssetBundleIdAttribute));
        }

        protected override void Write(ISerializationContext context, XmlElement element, AssetInfoResourceDatabaseEntry instance)
        {
            const string AssetBundleIdAttribute = "AssetBundleId";

            base.Write(context, element, instance);

            var assetBundleMetadata = context?.GetService<IAssetBundleMetadata>();

            // Leaving the attribute out under a bundle keeps nested entries free of their own
            // bundle id, which the manifest provider requires when it reads them back.
            if (assetBundleMetadata == null)
            {
                element.SetNonDefaultAttribute(
                    AssetBundleIdAttribute,
                    instance.AssetBundleId.Value,
                    default(string));
            }
        }
    }
}
