/*
 * Base format for resource database entries that point at an asset file. It adds SourcePath and
 * Sha1 to whatever ResourceDatabaseEntryXmlFormat<T> handles. Derived formats call base.Populate
 * and base.Write first and then add their own attributes.
 */
namespace Turbine.Assets.Xml
{
    using System;
    using global::Turbine.DependencyInjection;
    using global::Turbine.IO;
    using global::Turbine.Resources;
    using global::Turbine.Xml;

    public abstract class AssetResourceDatabaseEntryXmlFormat<T> : ResourceDatabaseEntryXmlFormat<T>
        where T : AssetResourceDatabaseEntry, new()
    {
        public AssetResourceDatabaseEntryXmlFormat(Action<IServiceCollection> configureServices = null)
            : base(
                configureServices)
        {
        }

        public AssetResourceDatabaseEntryXmlFormat(
            Action<IServiceCollection> configureReaderServices,
            Action<IServiceCollection> configureWriterServices)
            : base(
                configureReaderServices,
                configureWriterServices)
        {
        }

        protected override void Populate(
            ISerializationContext context,
            System.Xml.XmlElement element,
            T instance)
        {
            base.Populate(context, element, instance);

            const string SourcePathAttribute = "SourcePath";

            const string SourcePathAlternateAttribute = "Path";

            const string Sha1Attribute = "Sha1";

            // SourcePath is preferred and Path is accepted as an alternate. With neither set, the
            // value is an empty string rather than null, which the bundle format's legacy check
            // relies on.
            instance.SourcePath = GetFirstSetAttribute(
                    element,
                    SourcePathAttribute,
                    SourcePathAlternateAttribute)
                ?? string.Empty;

            // Sha1 is an empty string when the attribute is absent.
            instance.Sha1 = element.GetAttribute(Sha1Attribute);
        }

        protected override void Write(ISerializationContext context, System.Xml.XmlElement element, T instance)
        {
            base.Write(context, element, instance);

            const string SourcePathAttribute = "SourcePath";

            const string Sha1Attribute = "Sha1";

            // Only the SourcePath name is written; Path is accepted on read but never produced.
            element.SetNonDefaultAttribute(
                SourcePathAttribute,
                instance.SourcePath,
                default(string));

            element.SetNonDefaultAttribute(
                Sha1Attribute,
                instance.Sha1,
                default(string));
        }
    }
}
