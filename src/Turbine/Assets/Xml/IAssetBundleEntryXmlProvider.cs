/*
 * Declares how a bundle's entries are written to, and read from, child elements of that bundle's
 * XML element.
 */
namespace Turbine.Assets.Xml {

    using Turbine.IO;
    using Turbine.Xml;
    using System.Xml;

    public interface IAssetBundleEntryXmlProvider {

        void WriteEntries(ISerializationContext context, XmlElement element, IAssetBundleMetadata assetBundle);

        void ReadEntries(ISerializationContext context, XmlElement element, IAssetBundleMetadata assetBundle);

    }

}
