/*
 * Registers RsaKeyProvider as the singleton IRsaKeyProvider, rejecting a null collection and
 * returning it for chaining.
 */
using Turbine.Security.Cryptography;

namespace Turbine.DependencyInjection
{
	public static class CryptographyServiceCollectionExtensions
	{
		public static IServiceCollection AddRsaKeyProvider(this IServiceCollection serviceCollection)
		{
			Guard.Argument.IsNotNull( serviceCollection, nameof( serviceCollection ) );

			return serviceCollection.AddSingleton<IRsaKeyProvider, RsaKeyProvider>();
		}
	}
}
