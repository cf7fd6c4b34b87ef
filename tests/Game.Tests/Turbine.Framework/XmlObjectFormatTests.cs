/*
 * Tests the Turbine XML formats. The first test wires services as the client does: element names
 * map to types, types map to formats, a by-element resolver and a resolving format combine them,
 * and a MetricTypeLookup resolves metric type ids. It then writes a Metric and a MetricType
 * through IXmlObjectFormat and reads each one back. The other two tests switch the current culture
 * to German, where the decimal mark is a comma and the day comes before the month, check that
 * attribute parsing is unaffected, and restore the culture in finally.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Turbine;
using Turbine.Assets.Xml.AssetVariantFilterProperties;
using Turbine.DependencyInjection;
using Turbine.Devices;
using Turbine.Devices.Xml;
using Turbine.IO;
using Turbine.Xml;
using Xunit;

namespace Game.Tests.Turbine.Framework
{
    /// <summary>
    /// Turbine.Xml: the resolving XML format, wired as the client's XML formats wire it, writes objects
    /// and reads them back, choosing the format by the instance's type and then by the element's name.
    /// </summary>
    public class XmlObjectFormatTests
    {
        [Fact]
        public void WriteThenRead_RoundTripsMetricsThroughTheResolvingFormat()
        {
            // An int metric type rated on the range 0 to 5, so the value 3 written below lies
            // inside that range.
            var quality = new MetricType("quality", "Quality", typeof(int), 0, 5, isRating: true);
            var context = SerializationContext.Build(services =>
            {
                services.AddXmlElementTypeResolver(elements =>
                {
                    elements["Metric"] = typeof(Metric);
                    elements["MetricType"] = typeof(MetricType);
                });
                services.AddXmlObjectFormatResolver(formats =>
                {
                    formats[typeof(Metric)] = new MetricXmlFormat();
                    formats[typeof(MetricType)] = new MetricTypeXmlFormat();
                });
                services.AddXmlObjectFormatByElementResolver();
                services.AddResolvingXmlObjectFormat();
                // Reading a Metric looks up its type by id here, which is why the metric read back
                // refers to this same quality instance.
                services.AddSingleton(new MetricTypeLookup(new Dictionary<string, MetricType> { ["quality"] = quality }));
            });
            var format = context.GetRequiredService<IXmlObjectFormat>();

            using (var stream = new MemoryStream())
            {
                format.Write(context, stream, new Metric(quality, 3));
                // The stream is rewound to the start so the read sees exactly what was just
                // written.
                stream.Position = 0;
                var metric = Assert.IsType<Metric>(format.Read(context, stream));

                Assert.Same(quality, metric.Type);
                Assert.Equal(3, metric.Value);
            }

            using (var stream = new MemoryStream())
            {
                format.Write(context, stream, quality);
                stream.Position = 0;
                var type = Assert.IsType<MetricType>(format.Read(context, stream));

                Assert.Equal("quality", type.Id);
                Assert.Equal(typeof(int), type.Type);
                Assert.Equal(0, type.MinValue);
                Assert.Equal(5, type.MaxValue);
                Assert.True(type.IsRating);
            }
        }

        [Fact]
        public void FractionalAttributes_ReadTheSameWhereTheDecimalMarkIsAComma()
        {
            var document = new XmlDocument();
            // Under de-DE, parsing with the current culture would treat the dot as a group
            // separator and read "1.2" as 12, so these values show whether the format parses
            // culture-invariantly.
            document.LoadXml("<AspectRatio Min=\"1.2\" Max=\"1.78\" />");
            var culture = CultureInfo.CurrentCulture;
            // The culture change is undone in finally, so a failed assertion cannot leave German
            // formatting in place for later tests.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var ratio = new AspectRatioAssetVariantFilterPropertyXmlFormat().Read(null, document.DocumentElement);

                Assert.Equal(1.2f, ratio.Min);
                Assert.Equal(1.78f, ratio.Max);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DateAttributes_ReadTheSameWhereTheDayComesBeforeTheMonth()
        {
            var document = new XmlDocument();
            var createdOn = new System.DateTime(2020, 1, 2, 3, 4, 5);
            // Invariant formatting puts the month first, as in 01/02/2020 03:04:05. Read with
            // de-DE rules, that would become 1 February rather than 2 January.
            document.LoadXml($"<Metadata CreatedOn=\"{createdOn.ToString(CultureInfo.InvariantCulture)}\" />");
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(createdOn, document.DocumentElement.GetAttributeAsDateTime("CreatedOn"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
