/*
 * Registers the XML format services as singletons: a name-to-type map, a type-to-format map, the
 * resolver that chains the two, and ResolvingXmlObjectFormat as the IXmlObjectFormat. Their
 * constructors take each other's services, so all four registrations are needed together.
 */
using System;
using System.Collections.Generic;

using static Turbine.Guard;
using Turbine.Xml;

namespace Turbine.DependencyInjection
{
	public static class XmlServiceCollectionExtensions
	{
		public static IServiceCollection AddXmlElementTypeResolver(this IServiceCollection serviceCollection, Action<IDictionary<string, Type>> configureTypeMap)
		{
			Argument.IsNotNull(serviceCollection, nameof(serviceCollection));

			return serviceCollection.AddSingleton<IXmlElementTypeResolver>(sp =>
			{
				var typeMap = new Dictionary<string, Type>();
				// The configure action runs inside the factory, not at registration. A null action
				// leaves the map empty, so every lookup returns null.
				configureTypeMap?.Invoke(typeMap);

				return new XmlElementTypeResolver(typeMap);
			});
		}

		public static IServiceCollection AddXmlObjectFormatResolver(this IServiceCollection serviceCollection, Action<IDictionary<Type, IXmlObjectFormat>> configureFormats)
		{
			Argument.IsNotNull(serviceCollection, nameof(serviceCollection));

			return serviceCollection.AddSingleton<IXmlObjectFormatResolver>(sp =>
			{
				var typeMap = new Dictionary<Type, IXmlObjectFormat>();
				// Keys must be exact types, because the resolver does no base-type lookup.
				configureFormats?.Invoke(typeMap);

				return new XmlObjectFormatResolver(typeMap);
			});
		}

		public static IServiceCollection AddXmlObjectFormatByElementResolver(this IServiceCollection serviceCollection)
		{
			Argument.IsNotNull(serviceCollection, nameof(serviceCollection));

			return serviceCollection.AddSingleton<IXmlObjectFormatByElementResolver, XmlObjectFormatByElementResolver>();
		}

		public static IServiceCollection AddResolvingXmlObjectFormat(this IServiceCollection serviceCollection)
		{
			Argument.IsNotNull(serviceCollection, nameof(serviceCollection));

			return serviceCollection.AddSingleton<IXmlObjectFormat, ResolvingXmlObjectFormat>();
		}
	}
}
