/*
 * Dispatches XML reading and writing to per-type formats. Writing and element naming look up the
 * format by the instance's runtime type, or by the target of a SurrogateForAttribute declared on
 * that type. Reading looks up the format from the element's name through the by-element resolver.
 * The instance itself, not a converted one, is handed to the chosen format.
 */
using System.Reflection;
using System.Xml;

using Turbine.ComponentModel;
using Turbine.DependencyInjection;
using static Turbine.Guard;
using Turbine.IO;

namespace Turbine.Xml
{
	public class ResolvingXmlObjectFormat : XmlObjectFormat
	{
		public IXmlObjectFormatResolver XmlObjectFormatResolver { get; }
		public IXmlObjectFormatByElementResolver XmlObjectFormatByElementResolver { get; }

		public ResolvingXmlObjectFormat(IXmlObjectFormatResolver xmlObjectFormatResolver, IXmlObjectFormatByElementResolver xmlObjectFormatByElementResolver) : base(null)
		{
			Argument.IsNotNull(xmlObjectFormatResolver, nameof(xmlObjectFormatResolver));
			Argument.IsNotNull(xmlObjectFormatByElementResolver, nameof(xmlObjectFormatByElementResolver));

			XmlObjectFormatResolver = xmlObjectFormatResolver;
			XmlObjectFormatByElementResolver = xmlObjectFormatByElementResolver;
		}

		public override string GetPreferredElementName(object instance)
		{
			Argument.IsNotNull(instance, nameof(instance));

			var instanceType = instance.GetType();
			var type = ResolveSurrogate(instanceType);

			var format = XmlObjectFormatResolver.GetXmlObjectFormat(type);

			// The resolved format, not this class, chooses the root element name that the base
			// stream Write uses.
			return format.GetPreferredElementName(instance);
		}

		public override object Read(ISerializationContext context, XmlElement element)
		{
			var format = XmlObjectFormatByElementResolver.GetXmlObjectFormat(element);
			return format.Read(context, element);
		}

		public override void Write(ISerializationContext context, XmlElement element, object instance)
		{
			Argument.IsNotNull(instance, nameof(instance));

			var instanceType = instance.GetType();
			
			var type = ResolveSurrogate(instanceType);
			var format = XmlObjectFormatResolver.GetXmlObjectFormat(type);
			format.Write(context, element, instance);
		}

		private System.Type ResolveSurrogate(System.Type type)
		{
			// Inherit is false, so only an attribute on the exact runtime type counts; a subclass
			// of a surrogate type resolves to itself.
			var surrogate = type.GetCustomAttribute<SurrogateForAttribute>(false);
			if (surrogate != null)
				return surrogate.TargetType;

			return type;
		}
	}
}
