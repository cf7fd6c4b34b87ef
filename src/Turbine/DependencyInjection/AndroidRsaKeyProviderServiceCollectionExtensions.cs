using Turbine.Security.Cryptography;

namespace Turbine.DependencyInjection
{
	public static class AndroidRsaKeyProviderServiceCollectionExtensions
	{
		/// <summary>
		/// Registers the RSA key provider the account service signs in with, on Android as
		/// elsewhere the portable RsaKeyProvider.
		/// </summary>
		public static IServiceCollection AddAndroidRsaKeyProvider(this IServiceCollection serviceCollection)
		{
			Guard.Argument.IsNotNull(serviceCollection, nameof(serviceCollection));

			return serviceCollection.AddSingleton<IRsaKeyProvider, RsaKeyProvider>();
		}
	}
}
