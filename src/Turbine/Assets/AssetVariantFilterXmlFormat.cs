/*
 * Reads and writes an asset variant filter as one XML element: the Name and Id attributes give the
 * filter's identity, and each child element holds one property. Child elements are handed to the
 * IXmlObjectFormat taken from the serialization context, so the context's registrations decide
 * which property elements are recognized. Read creates the filter first and then adds properties
 * in document order. Write mirrors this by setting both attributes and appending one child element
 * per property.
 */
namespace Turbine.Assets
{
    using System;
    using System.Linq;
    using System.Xml;

    using Turbine.DependencyInjection;
    using Turbine.IO;
    using Turbine.Xml;

    public class AssetVariantFilterXmlFormat : XmlObjectFormat<AssetVariantFilter>
    {
        /// <summary>
        /// Both constructors only forward service configuration to the base format. The
        /// one-callback form passes a single configuration, and the two-callback form passes
        /// separate reader and writer configurations.
        /// </summary>
        public AssetVariantFilterXmlFormat(Action<IServiceCollection> configureServices = null)
            : base(
                configureServices)
        {
        }

        public AssetVariantFilterXmlFormat(
            Action<IServiceCollection> configureReaderServices,
            Action<IServiceCollection> configureWriterServices)
            : base(
                configureReaderServices,
                configureWriterServices)
        {
        }

        public override AssetVariantFilter Read(ISerializationContext context, XmlElement element)
        {
            Guard.Argument.IsNotNull(context, nameof(context));
            Guard.Argument.IsNotNull(element, nameof(element));

            const string NameAttribute = "Name";
            const string IdAttribute = "Id";

            var name = element.GetAttributeAsString(NameAttribute);

            var id = element.GetAttributeAsGuid(IdAttribute);

            var assetVariantFilter = new AssetVariantFilter(
                name,
                id);

            // Children go through the context's general object format, not a fixed property
            // format, so any element it maps to an AssetVariantFilterProperty is accepted.
            var objectFormat = context.GetRequiredService<IXmlObjectFormat>();

            // Only element nodes are read; whitespace, text and comment nodes between children are
            // skipped.
            foreach (var childElement in element.ChildNodes.OfType<XmlElement>())
            {
                var property = objectFormat.Read(context, childElement);

                // A child that reads as null, or as an object that is not a property, fails the
                // whole read, so no partly filled filter is returned.
                Guard.State.IsNotNull(
                    property,
                    "Failed to read property from element \"{0}\" while reading an asset variant filter.",
                    childElement.LocalName);

                var assetVariantFilterProperty = property as AssetVariantFilterProperty;

                Guard.State.IsNotNull(
                    assetVariantFilterProperty,
                    "Failed to cast a child object of type \"{0}\" to an asset variant filter property while reading an asset variant filter.",
                    property?.GetType());

                assetVariantFilter.AddProperty(
                    assetVariantFilterProperty);
            }

            return assetVariantFilter;
        }

        public override void Write(ISerializationContext context, XmlElement element, AssetVariantFilter instance)
        {
            Guard.Argument.IsNotNull(context, nameof(context));
            Guard.Argument.IsNotNull(element, nameof(element));
            Guard.Argument.IsNotNull(instance, nameof(instance));

            const string NameAttribute = "Name";
            const string IdAttribute = "Id";

            element.SetAttribute(NameAttribute, instance.Name);
            element.SetAttribute(IdAttribute, instance.Id.ToString());

            var objectFormat = context.GetRequiredService<IXmlObjectFormat>();

            foreach (var property in instance.Properties)
            {
                // The child element is named by the same object format that reads it back, so a
                // written property maps back to its type on Read.
                var preferredElementName = objectFormat.GetPreferredElementName(property);

                // The child is created from the parent's OwnerDocument because an XmlElement can
                // only be appended within its own document.
                var childElement = element.OwnerDocument.CreateElement(preferredElementName);
                objectFormat.Write(context, childElement, property);
                element.AppendChild(childElement);
            }
        }
    }
}
