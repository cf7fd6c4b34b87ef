using System;
using Turbine;
using static Turbine.Guard;
using Turbine.Mgp.LogUpload;

namespace Turbine.DependencyInjection
{
	/// <summary>Contains extension methods for <see cref="IServiceCollection"/> related to the <see cref="Turbine.Mgp.LogUpload.ILogUploadService"/>.</summary>
	public static class LogUploadServiceCollectionExtensions
	{
		/// <summary>Adds the MGP log upload service to the service collection.</summary>
		/// <param name="serviceCollection">A service collection containing service types.</param>
		/// <param name="configure">A callback for configuring the service options.</param>
		/// <returns>The service collection.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="serviceCollection"/> is <c>null</c>.</exception>
		public static IServiceCollection AddMgpLogUploadService(this IServiceCollection serviceCollection, Action<LogUploadServiceOptions> configure = null)
		{
			// Only the collection is checked; a null configure callback is passed on to Configure
			// as is, so whether it is allowed depends on that method.
			Argument.IsNotNull(serviceCollection, nameof(serviceCollection));

			serviceCollection.Configure(configure);
			// Registered as a singleton, so every consumer shares one service and one options
			// instance for the container's lifetime.
			serviceCollection.AddSingleton<ILogUploadService, LogUploadService>();

			return serviceCollection;
		}
	}
}
