/*
 * Converts a pixel-density variant filter property to and from an XML element with integer Min and
 * Max attributes. Read fills any missing bound with a default, and Write writes both bounds back.
 */
namespace Turbine.Assets.Xml.AssetVariantFilterProperties {

    using System.Xml;
    using Turbine.IO;
    using Turbine.Xml;

    using AssetFilterProps = Turbine.Assets.AssetVariantFilterProperties;

    public class PixelDensityAssetVariantFilterPropertyXmlFormat : XmlObjectFormat<AssetFilterProps.PixelDensityAssetVariantFilterProperty> {

        private const string MinAttribute = "Min";
        private const string MaxAttribute = "Max";

        public override AssetFilterProps.PixelDensityAssetVariantFilterProperty Read(ISerializationContext context, XmlElement element) {
            Guard.Argument.IsNotNull(context, "context");
            Guard.Argument.IsNotNull(element, "element");
            var min = element.GetAttributeAsInt32(MinAttribute, 0);
            // A missing Min becomes 0 and a missing Max becomes int.MaxValue. For example, an
            // element with only Min="2" reads as the range 2 to 2147483647.
            var max = element.GetAttributeAsInt32(MaxAttribute, int.MaxValue);

            return new AssetFilterProps.PixelDensityAssetVariantFilterProperty {
                Min = min,
                Max = max
            };
        }

        public override void Write(ISerializationContext context, XmlElement element, AssetFilterProps.PixelDensityAssetVariantFilterProperty instance) {
            Guard.Argument.IsNotNull(element, "element");
            Guard.Argument.IsNotNull(instance, "instance");
            element.SetAttribute(MinAttribute, instance.Min.ToString());
            element.SetAttribute(MaxAttribute, instance.Max.ToString());
        }

    }

}
