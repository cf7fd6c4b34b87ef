/*
 * Registers the Unity environment service as a singleton IUnityEnvironment, either by naming the
 * UnityEnvironment type or by passing an existing instance.
 */
using static Turbine.Guard;
using Turbine.Unity;

namespace Turbine.DependencyInjection
{
	public static class UnityServiceCollectionExtensions
	{
		public static IServiceCollection AddUnityEnvironment(this IServiceCollection serviceCollection)
		{
			Argument.IsNotNull(serviceCollection, "serviceCollection");

			return serviceCollection.AddSingleton<IUnityEnvironment, UnityEnvironment>();
		}

		public static IServiceCollection AddUnityEnvironment(this IServiceCollection serviceCollection, IUnityEnvironment environment)
		{
			Argument.IsNotNull(serviceCollection, "serviceCollection");

			// Only the collection is checked; environment goes to AddSingleton unchecked.
			return serviceCollection.AddSingleton(environment);
		}
	}
}
