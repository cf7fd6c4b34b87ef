/*
 * Checks that the collection is not null, then registers WWWRequestFactory, imported under the
 * alias WwwWebRequestFactory, as the singleton IWebRequestFactory.
 */
using static Turbine.Guard;
using IWebRequestFactory = Turbine.Net.IWebRequestFactory;
using WwwWebRequestFactory = Turbine.Net.WWWRequestFactory;

namespace Turbine.DependencyInjection
{
	public static class UnityNetServiceCollectionExtensions
	{
		public static IServiceCollection AddUnityWWWFactory(this IServiceCollection serviceCollection)
		{
			Argument.IsNotNull(serviceCollection, "serviceCollection");

			return serviceCollection.AddSingleton<IWebRequestFactory, WwwWebRequestFactory>();
		}
	}
}
