using System;
using System.Collections.Generic;
using System.Linq;
using Turbine.DependencyInjection;

namespace Turbine
{
	/// <summary>
	/// Typed lookups over <see cref="IServiceProvider"/>.
	/// </summary>
	public static class ServiceProviderExtensions
	{
		/// <summary>
		/// Returns the service of type T, or default when none is registered.
		/// </summary>
		public static T GetService<T>(this IServiceProvider serviceProvider)
		{
			Guard.Argument.IsNotNull(serviceProvider, nameof(serviceProvider));

			var service = serviceProvider.GetService(typeof(T));
			return service is T ? (T)service : default(T);
		}

		/// <summary>
		/// Returns the service of type T; throws <see cref="ResolveFailedException"/> when none is registered.
		/// </summary>
		public static T GetRequiredService<T>(this IServiceProvider serviceProvider)
		{
			Guard.Argument.IsNotNull(serviceProvider, nameof(serviceProvider));

			var service = serviceProvider.GetService(typeof(T));
			if (service == null)
			{
				throw new ResolveFailedException(typeof(T));
			}

			return (T)service;
		}

		/// <summary>
		/// Returns every registered service of type T, in registration order; empty when none is.
		/// </summary>
		public static IEnumerable<T> GetServices<T>(this IServiceProvider serviceProvider)
		{
			Guard.Argument.IsNotNull(serviceProvider, nameof(serviceProvider));

			var services = serviceProvider.GetService(typeof(IEnumerable<T>)) as IEnumerable<T>;
			return services ?? Enumerable.Empty<T>();
		}
	}
}
