/*
 * Extends a service collection with one call that registers the Unity task scheduler.
 */
using static Turbine.Guard;
using Turbine.Threading.Tasks;

namespace Turbine.DependencyInjection
{
	public static class UnityTasksServiceCollectionExtensions
	{
		/// <summary>
		/// Registers one shared UnityTaskScheduler as IUnityTaskScheduler.
		/// </summary>
		public static IServiceCollection AddUnityTaskScheduler(this IServiceCollection serviceCollection)
		{
			// The collection is checked for null before anything is registered.
			Argument.IsNotNull(serviceCollection, "serviceCollection");

			return serviceCollection.AddSingleton<IUnityTaskScheduler, UnityTaskScheduler>();
		}
	}
}
