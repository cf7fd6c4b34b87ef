/*
 * Converts an integer-metric variant filter property to and from an XML element whose Metric
 * attribute names the metric and whose Min and Max attributes hold integer bounds. Read passes the
 * metric id to the constructor and then sets the bounds. Write copies all three values back to
 * attributes.
 */
namespace Turbine.Assets.Xml.AssetVariantFilterProperties {

    using System.Xml;
    using Turbine.IO;
    using Turbine.Xml;
    using AssetFilterProps = Turbine.Assets.AssetVariantFilterProperties;

    public class IntegerMetricAssetVariantFilterPropertyXmlFormat : XmlObjectFormat<AssetFilterProps.IntegerMetricAssetVariantFilterProperty> {

        private const string MetricIdAttribute = "Metric";
        private const string MinAttribute = "Min";
        private const string MaxAttribute = "Max";

        public override AssetFilterProps.IntegerMetricAssetVariantFilterProperty Read(ISerializationContext context, XmlElement element) {
            Guard.Argument.IsNotNull(context, "context");
            Guard.Argument.IsNotNull(element, "element");
            // The defaults are an empty metric id and 0 for each bound, so an element with no
            // attributes gives a range of 0 to 0.
            var metricId = element.GetAttributeAsString(MetricIdAttribute, "");
            var min = element.GetAttributeAsInt32(MinAttribute, 0);
            var max = element.GetAttributeAsInt32(MaxAttribute, 0);

            return new AssetFilterProps.IntegerMetricAssetVariantFilterProperty(metricId) {
                Min = min,
                Max = max
            };
        }

        /// <summary>
        /// Unlike Read, Write does not check the context, because it never uses it.
        /// </summary>
        public override void Write(ISerializationContext context, XmlElement element, AssetFilterProps.IntegerMetricAssetVariantFilterProperty instance) {
            Guard.Argument.IsNotNull(element, "element");
            Guard.Argument.IsNotNull(instance, "instance");
            element.SetAttribute(MetricIdAttribute, instance.MetricId);
            element.SetAttribute(MinAttribute, instance.Min.ToString());
            element.SetAttribute(MaxAttribute, instance.Max.ToString());
        }

    }

}
