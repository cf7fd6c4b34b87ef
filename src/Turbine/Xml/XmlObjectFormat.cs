/*
 * Untyped counterpart of XmlObjectFormat<T>. Read loads a stream into an XmlDocument and hands its
 * root to the abstract element Read. Write builds a document whose root is named by
 * GetPreferredElementName, lets the abstract element Write fill it, then writes it to the stream
 * indented.
 */
using System;
using System.IO;
using System.Xml;

using Turbine.DependencyInjection;
using static Turbine.Guard;
using Turbine.IO;

namespace Turbine.Xml
{
	public abstract class XmlObjectFormat : ObjectFormat, IXmlObjectFormat
	{
		public XmlObjectFormat(Action<IServiceCollection> configureServices = null) : base(configureServices) { }
		public XmlObjectFormat(Action<IServiceCollection> configureReaderServices, Action<IServiceCollection> configureWriterServices) : base(configureReaderServices, configureWriterServices) { }

		public virtual string GetPreferredElementName(object instance)
		{
			Argument.IsNotNull(instance, nameof(instance));
			// Uses the runtime type, so a derived instance is named after its own class.
			// ResolvingXmlObjectFormat overrides this to ask the resolved format instead.
			return instance.GetType().Name;
		}

		public override object Read(ISerializationContext context, Stream stream)
		{
			var readerContext = CreateReaderSerializationContext(context);

			var document = new XmlDocument();
			// With no resolver, external resources that the document names are not fetched, as in
			// the typed version.
			document.XmlResolver = null;
			document.Load(stream);

			return Read(readerContext, document.DocumentElement);
		}

		public object Read(XmlElement element)
		{
			var readerContext = CreateReaderSerializationContext(null);
			return Read(readerContext, element);
		}

		public abstract object Read(ISerializationContext context, XmlElement element);

		public override void Write(ISerializationContext context, Stream stream, object instance)
		{
			// Checked first because the root element name is derived from the instance.
			Argument.IsNotNull(instance, nameof(instance));

			var writerContext = CreateWriterSerializationContext(context);

			var document = new XmlDocument();
			var elementName = GetPreferredElementName(instance);
			var element = document.CreateElement(elementName);

			document.AppendChild(element);
			Write(writerContext, element, instance);

			var xmlWriterSettings = GetXmlWriterSettings(writerContext);
			using (var xmlWriter = System.Xml.XmlWriter.Create(stream, xmlWriterSettings))
			{
				document.WriteContentTo(xmlWriter);
			}
		}

		protected virtual XmlWriterSettings GetXmlWriterSettings(ISerializationContext context)
		{
			return new XmlWriterSettings() { Indent = true };
		}

		public void Write(XmlElement element, object instance)
		{
			var writerContext = CreateWriterSerializationContext(null);
			Write(writerContext, element, instance);
		}

		public abstract void Write(ISerializationContext context, XmlElement element, object instance);
	}
}
