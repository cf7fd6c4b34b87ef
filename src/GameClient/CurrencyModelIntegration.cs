/*
 * Registers CurrencyModel as a singleton in the service collection, after guarding that the
 * collection is not null.
 */
using Turbine;
using Turbine.DependencyInjection;

namespace GameClient
{
	public static class CurrencyModelIntegration
	{
		public static IServiceCollection AddCurrencyModel(this IServiceCollection serviceCollection)
		{
			Turbine.Guard.Argument.IsNotNull(serviceCollection, nameof(serviceCollection));
			serviceCollection.AddSingleton<CurrencyModel>();

			return serviceCollection;
		}
	}
}
