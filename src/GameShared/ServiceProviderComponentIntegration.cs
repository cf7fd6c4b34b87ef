/*
 * Registers a GameStaticDataProvider subtype as a singleton and maps StaticDataProvider requests
 * to that subtype through AddProxy.
 */
using Turbine;
using Turbine.DependencyInjection;
using Turbine.Logging;
using Turbine.Diagnostics;
using Turbine.Resources;
using Turbine.IO;
using Turbine.StaticResources;

namespace GameShared
{
	public static class ServiceProviderComponentIntegration
	{
		public static IServiceCollection AddStaticDataProvider<T>(this IServiceCollection serviceCollection)
			where T:GameStaticDataProvider
		{
			Guard.Argument.IsNotNull(serviceCollection, "serviceCollection");
			return serviceCollection
				.AddSingleton<T>()
				.AddProxy<StaticDataProvider, T>();
		}
	}
}
