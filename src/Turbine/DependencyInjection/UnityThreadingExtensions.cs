/*
 * Extends a service collection with one call that registers the update queue provider.
 */
using static Turbine.Guard;
using Turbine.Threading;

namespace Turbine.DependencyInjection
{
	public static class UnityThreadingExtensions
	{
		/// <summary>
		/// Registers one shared UpdateQueueProvider as IUpdateQueueProvider.
		/// </summary>
		public static IServiceCollection AddUpdateQueueProvider(this IServiceCollection serviceCollection)
		{
			Argument.IsNotNull(serviceCollection, "serviceCollection");

			// The collection that AddSingleton returns is passed back, so further registrations
			// can chain on it.
			return serviceCollection.AddSingleton<IUpdateQueueProvider, UpdateQueueProvider>();
		}
	}
}
