using System;
using System.Collections.Generic;
using Turbine.DependencyInjection;

namespace Turbine.IO
{
	/// <summary>
	/// A serialization context over its own registrations; a service it lacks is asked of the
	/// parent context, so nested formats still see the services of the formats around them.
	/// </summary>
	public class SerializationContext : ISerializationContext
	{
		public static readonly ISerializationContext Empty = new SerializationContext(new BasicServiceCollection(), null);

		private readonly BasicServiceProvider serviceProvider;

		public ISerializationContext Parent { get; }

		public SerializationContext(IList<ServiceDescriptor> registrations, ISerializationContext parent = null)
		{
			Guard.Argument.IsNotNull(registrations, nameof(registrations));

			Parent = parent;
			serviceProvider = new BasicServiceProvider(registrations, parent);
		}

		public object GetService(Type serviceType)
		{
			// The context itself answers for its own interfaces.
			if (serviceType == typeof(ISerializationContext))
			{
				return this;
			}

			return serviceProvider.GetService(serviceType) ?? Parent?.GetService(serviceType);
		}

		/// <summary>
		/// Builds a context from the registrations that configureServices adds, over the given parent.
		/// </summary>
		public static ISerializationContext Build(Action<IServiceCollection> configureServices, ISerializationContext parent = null)
		{
			var serviceCollection = new BasicServiceCollection();
			configureServices?.Invoke(serviceCollection);
			return new SerializationContext(serviceCollection, parent);
		}
	}
}
