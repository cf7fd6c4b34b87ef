/*
 * Maps an element to a type by looking up its local name in a supplied dictionary. An unmapped
 * name gives null.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using static Turbine.Guard;
namespace Turbine.Xml
{
	public class XmlElementTypeResolver : IXmlElementTypeResolver
	{
		private IDictionary<string, Type> types;

		public XmlElementTypeResolver(IDictionary<string, Type> types)
		{
			Argument.IsNotNull(types, nameof(types));

			this.types = types;
		}

		public Type GetXmlObjectType(XmlElement element)
		{
			Argument.IsNotNull(element, nameof(element));

			// LocalName drops any prefix, so <d:Metric> and <Metric> map to the same entry.
			types.TryGetValue(element.LocalName, out var type);
			return type;
		}
	}
}
