using System;
using Turbine.DependencyInjection;

namespace Turbine.Net.Android
{
	public static class AndroidWebRequestFactoryServiceCollectionExtensions
	{
		/// <summary>
		/// Registers the Android web request factory as the IWebRequestFactory; the options are built
		/// and configured when the factory is first resolved.
		/// </summary>
		public static IServiceCollection AddAndroidWebRequestFactory(this IServiceCollection serviceCollection, Action<AndroidWebRequestFactoryOptions> configure = null)
		{
			Guard.Argument.IsNotNull(serviceCollection, nameof(serviceCollection));

			return serviceCollection.AddSingleton<IWebRequestFactory>(sp =>
			{
				var options = new AndroidWebRequestFactoryOptions();
				if (configure != null)
				{
					configure(options);
				}
				return new AndroidWebRequestFactory(options);
			});
		}
	}
}
