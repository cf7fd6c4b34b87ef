/*
 * Chains the two resolvers: the element's name selects a type, and the type selects a format. When
 * either step finds nothing, the result is null.
 */
using System.Xml;

using static Turbine.Guard;
namespace Turbine.Xml
{
	public class XmlObjectFormatByElementResolver : IXmlObjectFormatByElementResolver
	{
		public IXmlElementTypeResolver XmlElementTypeResolver { get; }
		public IXmlObjectFormatResolver XmlObjectFormatResolver { get; }

		public XmlObjectFormatByElementResolver(IXmlElementTypeResolver xmlElementTypeResolver, IXmlObjectFormatResolver xmlObjectFormatResolver)
		{
			Argument.IsNotNull(xmlElementTypeResolver, nameof(xmlElementTypeResolver));
			Argument.IsNotNull(xmlObjectFormatResolver, nameof(xmlObjectFormatResolver));

			XmlElementTypeResolver = xmlElementTypeResolver;
			XmlObjectFormatResolver = xmlObjectFormatResolver;
		}

		public IXmlObjectFormat GetXmlObjectFormat(XmlElement element)
		{
			var type = XmlElementTypeResolver.GetXmlObjectType(element);
			if (type == null)
				return null;

			// A mapped type with no registered format still yields null from this second lookup.
			return XmlObjectFormatResolver.GetXmlObjectFormat(type);
		}
	}
}
