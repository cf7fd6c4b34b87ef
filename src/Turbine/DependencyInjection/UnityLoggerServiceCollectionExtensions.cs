/*
 * Builds a UnityLogManager, lets the caller adjust its level flags, and registers it through
 * AddLogManager. The editor and release variants check Application.isEditor and either call that
 * method or return the collection unchanged.
 */
using System;

using static Turbine.Guard;
using Turbine.Logging.Unity;

using UnityEngine;

namespace Turbine.DependencyInjection
{
	public static class UnityLoggerServiceCollectionExtensions
	{
		public static IServiceCollection AddUnityLogManager(this IServiceCollection serviceCollection, Action<UnityLogManager> configure = null)
		{
			Argument.IsNotNull(serviceCollection, "serviceCollection");

			// The manager starts with its constructor defaults, which turn on every level except
			// Trace, before configure runs.
			var logManager = new UnityLogManager();

			if (configure != null)
			{
				configure(logManager);
			}

			return serviceCollection.AddLogManager(logManager);
		}

		public static IServiceCollection AddEditorUnityLogManager(this IServiceCollection serviceCollection, Action<UnityLogManager> configure = null)
		{
			Argument.IsNotNull(serviceCollection, "serviceCollection");

			// Outside the editor nothing is registered and configure is never called.
			return Application.isEditor ? serviceCollection.AddUnityLogManager(configure) : serviceCollection;
		}

		public static IServiceCollection AddReleaseUnityLogManager(this IServiceCollection serviceCollection, Action<UnityLogManager> configure = null)
		{
			Argument.IsNotNull(serviceCollection, "serviceCollection");

			return Application.isEditor ? serviceCollection : serviceCollection.AddUnityLogManager(configure);
		}
	}
}
