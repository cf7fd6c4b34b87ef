/*
 * Registers a log manager only where the app is running: the Editor methods register when
 * Application.isEditor is true and the Release methods when it is false, and otherwise each
 * returns the collection untouched. Each comes in two forms, one calling the parameterless
 * AddLogManager and one passing a given ILogManager through.
 */
using static Turbine.Guard;
using Turbine.Logging;

using UnityEngine;

using ILogManager = Turbine.Logging.ILogManager;

namespace Turbine.DependencyInjection
{
	public static class UnityLoggingServiceCollectionExtensions
	{
		public static IServiceCollection AddEditorLogManager(this IServiceCollection serviceCollection)
		{
			Argument.IsNotNull(serviceCollection, "serviceCollection");

			return Application.isEditor ? serviceCollection.AddLogManager() : serviceCollection;
		}

		public static IServiceCollection AddEditorLogManager(this IServiceCollection serviceCollection, ILogManager logManager)
		{
			Argument.IsNotNull(serviceCollection, "serviceCollection");

			// The logManager argument is not checked here; it goes to AddLogManager as is.
			return Application.isEditor ? serviceCollection.AddLogManager(logManager) : serviceCollection;
		}

		public static IServiceCollection AddReleaseLogManager(this IServiceCollection serviceCollection)
		{
			Argument.IsNotNull(serviceCollection, "serviceCollection");

			return Application.isEditor ? serviceCollection : serviceCollection.AddLogManager();
		}

		public static IServiceCollection AddReleaseLogManager(this IServiceCollection serviceCollection, ILogManager logManager)
		{
			Argument.IsNotNull(serviceCollection, "serviceCollection");

			return Application.isEditor ? serviceCollection : serviceCollection.AddLogManager(logManager);
		}
	}
}
