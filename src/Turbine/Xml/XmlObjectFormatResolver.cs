/*
 * Returns the format registered for exactly the given type, or null. Base types and interfaces are
 * not searched, so a subclass of a registered type gets null.
 */
using System;
using System.Collections.Generic;

using static Turbine.Guard;
namespace Turbine.Xml
{
	public class XmlObjectFormatResolver : IXmlObjectFormatResolver
	{
		private IDictionary<Type, IXmlObjectFormat> formats;

		public XmlObjectFormatResolver(IDictionary<Type, IXmlObjectFormat> formats)
		{
			Argument.IsNotNull(formats, nameof(formats));

			this.formats = formats;
		}

		public IXmlObjectFormat GetXmlObjectFormat(Type sourceType)
		{
			formats.TryGetValue(sourceType, out var format);
			return format;
		}
	}
}
