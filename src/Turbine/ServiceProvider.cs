using System;
using Turbine.DependencyInjection;

namespace Turbine
{
	/// <summary>
	/// The process-wide service provider for code that is not handed one. <see cref="Current"/>
	/// asks <see cref="Locator"/> on every read, so swapping the locator takes effect at once;
	/// with no locator set, Current is null.
	/// </summary>
	public static class ServiceProvider
	{
		public static Func<IServiceProvider> Locator { get; set; }

		public static IServiceProvider Current
		{
			get
			{
				var locator = Locator;
				return locator != null ? locator() : null;
			}
		}

		/// <summary>
		/// Builds a provider from the registrations that configureServices adds. It does not
		/// become <see cref="Current"/>; set <see cref="Locator"/> for that.
		/// </summary>
		public static IServiceProvider Build(Action<IServiceCollection> configureServices)
		{
			Guard.Argument.IsNotNull(configureServices, nameof(configureServices));

			var serviceCollection = new BasicServiceCollection();
			configureServices(serviceCollection);
			return new BasicServiceProvider(serviceCollection);
		}
	}
}
