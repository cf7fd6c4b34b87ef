/*
 * Base for typed XML formats. Subclasses implement Read and Write over a single XmlElement, and
 * this class adds stream entry points that load or build a whole XmlDocument around that element.
 * It also adds explicit untyped interface members that check and cast before delegating. The
 * overloads without a context create a fresh reader or writer context from null.
 */
using System;
using System.IO;
using System.Xml;

using Turbine.DependencyInjection;
using static Turbine.Guard;
using Turbine.IO;

namespace Turbine.Xml
{
	public abstract class XmlObjectFormat<T> : ObjectFormat<T>, IXmlObjectFormat<T>
	{
		public XmlObjectFormat(Action<IServiceCollection> configureServices = null) : base(configureServices) { }
		public XmlObjectFormat(Action<IServiceCollection> configureReaderServices, Action<IServiceCollection> configureWriterServices) : base(configureReaderServices, configureWriterServices) { }

		public virtual string GetPreferredElementName(object instance)
		{
			Argument.IsNotNull(instance, nameof(instance));
			// Uses the static type T, not the instance's runtime type, so a subclass instance
			// still gets T's name, such as MetricType.
			return typeof(T).Name;
		}

		public override T Read(ISerializationContext context, Stream stream)
		{
			var readerContext = CreateReaderSerializationContext(context);

			var document = new XmlDocument();
			// With no XmlResolver, external resources that the document references, such as a DTD,
			// are not fetched.
			document.XmlResolver = null;
			document.Load(stream);

			return Read(readerContext, document.DocumentElement);
		}

		object IXmlObjectReader.Read(ISerializationContext context, XmlElement element)
		{
			var instance = Read(context, element);

			// Only a null result from the typed Read fails this check.
			Guard.State.IsTrue(instance != null, "Deserialized instance \"{0}\" was not of type \"{1}\".", instance?.GetType().Name ?? "null", typeof(T));

			return instance;
		}

		public T Read(XmlElement element)
		{
			var readerContext = CreateReaderSerializationContext(null);
			return Read(readerContext, element);
		}

		public abstract T Read(ISerializationContext context, XmlElement element);

		protected virtual XmlWriterSettings GetXmlWriterSettings(ISerializationContext context)
		{
			return new XmlWriterSettings() { Indent = true };
		}

		public override void Write(ISerializationContext context, Stream stream, T instance)
		{
			var writerContext = CreateWriterSerializationContext(context);

			var document = new XmlDocument();
			var elementName = GetPreferredElementName(instance);
			var element = document.CreateElement(elementName);

			document.AppendChild(element);
			Write(writerContext, element, instance);

			var xmlWriterSettings = GetXmlWriterSettings(writerContext);
			using (var xmlWriter = System.Xml.XmlWriter.Create(stream, xmlWriterSettings))
			{
				// The using block disposes the writer, which flushes it. The default settings
				// leave the stream itself open.
				document.WriteContentTo(xmlWriter);
			}
		}

		void IXmlObjectWriter.Write(ISerializationContext context, XmlElement element, object instance)
		{
			// `is T` is false for null, so a null instance fails here, as does an instance of
			// another type.
			Guard.Argument.IsTrue(instance is T, nameof(instance), $"Invalid object of type \"{instance?.GetType().Name ?? "null"}\" passed to \"{GetType()}\".");

			var t = (T)instance;
			Write(context, element, t);
		}

		public void Write(XmlElement element, T instance)
		{
			var writerContext = CreateWriterSerializationContext(null);
			Write(writerContext, element, instance);
		}

		public abstract void Write(ISerializationContext context, XmlElement element, T instance);
	}
}
