/*
 * Registers the log manager singleton on a service collection. The one-argument AddLogManager
 * registers whatever LogManager.Current holds at the moment of the call, not at resolution. The
 * two-argument form first makes the given manager the global LogManager.Current and then registers
 * it.
 */
using Turbine.Logging;

namespace Turbine.DependencyInjection
{
	public static class LoggingServiceCollectionExtensions
	{
		public static IServiceCollection AddLogManager( this IServiceCollection serviceCollection )
		{
			Guard.Argument.IsNotNull( serviceCollection, nameof( serviceCollection ) );

			serviceCollection.AddSingleton<ILogManager>( LogManager.Current );

			return serviceCollection;
		}

		public static IServiceCollection AddLogManager( this IServiceCollection serviceCollection, ILogManager logManager )
		{
			Guard.Argument.IsNotNull( serviceCollection, nameof( serviceCollection ) );

			LogManager.Current = logManager;

			return serviceCollection.AddSingleton( logManager );
		}

		public static IServiceCollection AddConsoleLogManager( this IServiceCollection serviceCollection )
		{
			Guard.Argument.IsNotNull( serviceCollection, nameof( serviceCollection ) );

			// Goes through AddLogManager, so the console and null variants also replace the global
			// LogManager.Current as a side effect.
			return AddLogManager( serviceCollection, new LogManager<ConsoleLogger>() );
		}

		public static IServiceCollection AddNullLogManager( this IServiceCollection serviceCollection )
		{
			Guard.Argument.IsNotNull( serviceCollection, nameof( serviceCollection ) );

			return AddLogManager( serviceCollection, new LogManager<NullLogger>() );
		}
	}
}
