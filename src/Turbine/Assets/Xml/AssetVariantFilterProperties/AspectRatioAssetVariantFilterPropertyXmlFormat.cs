/*
 * Converts an aspect-ratio variant filter property to and from an XML element with Min and Max
 * attributes holding single-precision numbers. Read builds the property from the two attributes,
 * and Write stores both bounds back as text.
 */
namespace Turbine.Assets.Xml.AssetVariantFilterProperties {

    using System.Globalization;
    using System.Xml;
    using Turbine.IO;
    using Turbine.Xml;

    using AssetFilterProps = Turbine.Assets.AssetVariantFilterProperties;

    public class AspectRatioAssetVariantFilterPropertyXmlFormat : XmlObjectFormat<AssetFilterProps.AspectRatioAssetVariantFilterProperty> {

        private const string MinAttribute = "Min";
        private const string MaxAttribute = "Max";

        /// <summary>
        /// The context argument is not used here, so only the element is checked.
        /// </summary>
        public override AssetFilterProps.AspectRatioAssetVariantFilterProperty Read(ISerializationContext context, XmlElement element) {
            Guard.Argument.IsNotNull(element, "element");
            // Both reads pass 4/3 (about 1.333) as the default, so an element with neither
            // attribute gives a property whose Min and Max are both 4/3.
            var min = element.GetAttributeAsSingle(MinAttribute, 4f / 3f);
            var max = element.GetAttributeAsSingle(MaxAttribute, 4f / 3f);

            return new AssetFilterProps.AspectRatioAssetVariantFilterProperty {
                Min = min,
                Max = max
            };
        }

        public override void Write(ISerializationContext context, XmlElement element, AssetFilterProps.AspectRatioAssetVariantFilterProperty instance) {
            Guard.Argument.IsNotNull(element, "element");
            Guard.Argument.IsNotNull(instance, "instance");
            // Written with the invariant culture's number format, so the text does not depend on the
            // machine writing it.
            element.SetAttribute(MinAttribute, instance.Min.ToString(CultureInfo.InvariantCulture));
            element.SetAttribute(MaxAttribute, instance.Max.ToString(CultureInfo.InvariantCulture));
        }

    }

}
