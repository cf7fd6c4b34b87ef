using Turbine.Android.AppInfo;

namespace Turbine.DependencyInjection
{
	public static class AndroidAppInfoServiceCollectionExtensions
	{
		/// <summary>
		/// Registers the provider of the Android application's details (bundle id, locale,
		/// volume, battery); it is built when first resolved.
		/// </summary>
		public static IServiceCollection AddAndroidAppInfoProvider(this IServiceCollection serviceCollection)
		{
			Guard.Argument.IsNotNull(serviceCollection, nameof(serviceCollection));

			return serviceCollection.AddSingleton<AndroidAppInfoProvider>();
		}
	}
}
