using System;
using static Turbine.Guard;
using Turbine.Mgp.Logs;

namespace Turbine.DependencyInjection
{
  /// <summary>
  /// Extends the service collection to provide added functionality.
  /// </summary>
  public static class LogsServiceCollectionExtensions
  {
    /// <summary>
    /// Adds logs services to the service collection.
    /// </summary>
    /// <param name="serviceCollection">The service collection.</param>
    /// <param name="configure">Configuration functionality.</param>
    /// <returns>The service collection with logs services added.</returns>
    public static IServiceCollection AddMgpLogsService(this IServiceCollection serviceCollection, Action<LogsServiceOptions> configure = null)
    {
      Argument.IsNotNull(serviceCollection, nameof(serviceCollection));

      // A null configure delegate is passed through as is; whether that is accepted depends on the
      // Configure overload.
      serviceCollection.Configure(configure);
      // One LogsService instance is shared by every resolver of ILogsService.
      serviceCollection.AddSingleton<ILogsService, LogsService>();

      return serviceCollection;
    }

    /// <summary>
    /// Adds logs services to the service collection.
    /// </summary>
    /// <param name="serviceCollection">The service collection.</param>
    /// <param name="environmentKey">The environment key used to locate other services.</param>
    /// <returns>The service collection with logs services added.</returns>
    public static IServiceCollection AddLogsService(this IServiceCollection serviceCollection, string environmentKey)
    {
      Argument.IsNotNull(serviceCollection, nameof(serviceCollection));

      // The reservation name "logs" must match the key LogsService reads from its service locator.
      serviceCollection.AddMgpServiceLocatorReservation("logs", environmentKey);
      return serviceCollection;
    }
  }
}
