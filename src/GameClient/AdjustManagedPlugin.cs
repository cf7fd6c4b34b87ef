/*
 * Lets the client bootstrapper create an analytics target and keeps that target registered with an
 * AnalyticsManager. OnInitialized disposes any previous target, asks the subclass's CreatePlugin
 * for a new one, and assigns it through the Plugin setter. The setter removes the old target from
 * the manager's Targets and adds the new one. The logging subclass builds a
 * LoggerAnalyticsEventTarget from its stored options.
 */
using com.adjust.sdk;
using System;
using Turbine;
using Turbine.Client;

namespace GameClient
{
	public abstract class ClientBootstrapperManagedAnalyticsPlugin<T> : ClientBootstrapperManaged, IDisposable where T : class, IAnalyticsEventTarget
	{
		private T plugin;

		private AnalyticsManager AnalyticsManager
		{
			get;
			set;
		}
		private T Plugin
		{
			get
			{
				return this.plugin;
			}
			set
			{
				// Reassigning the same instance does nothing, so the setter never adds it to
				// Targets twice.
				if (this.plugin == value)
				{
					return;
				}
				if (this.AnalyticsManager != null && this.plugin != null)
				{
					this.AnalyticsManager.Targets.Remove(this.plugin);
				}
				this.plugin = value;
				if (this.AnalyticsManager != null && this.plugin != null)
				{
					this.AnalyticsManager.Targets.Add(this.plugin);
				}
			}
		}
		protected internal override void OnInitialized(ClientBootstrapper clientBootstrapper)
		{
			IDisposable disposable = this.Plugin as IDisposable;
			if (disposable != null)
			{
				disposable.Dispose();
			}
			// The result is cast with as, so a null return or a target that is not a T leaves
			// Plugin null: the old target is removed and nothing new is registered.
			this.Plugin = (CreatePlugin(clientBootstrapper) as T);
		}
		protected abstract IAnalyticsEventTarget CreatePlugin(ClientBootstrapper clientBootstrapper);
		public ClientBootstrapperManagedAnalyticsPlugin(AnalyticsManager analyticsManager)
		{
			Guard.Argument.IsNotNull(analyticsManager, "analyticsManager");
			this.AnalyticsManager = analyticsManager;
		}
		public void Dispose()
		{
			IDisposable disposable = this.Plugin as IDisposable;
			if (disposable != null)
			{
				disposable.Dispose();
			}
		}
	}
	public class ClientBootstrapperManagedLoggingPlugin : ClientBootstrapperManagedAnalyticsPlugin<LoggerAnalyticsEventTarget>
	{
		public LoggerAnalyticsEventTargetOptions Options
		{
			get;
			private set;
		}
		protected override IAnalyticsEventTarget CreatePlugin(ClientBootstrapper clientBootstrapper)
		{
			// Options may be null here; LoggerAnalyticsEventTarget then uses its Default options.
			return new LoggerAnalyticsEventTarget(this.Options, null);
		}
		public ClientBootstrapperManagedLoggingPlugin(AnalyticsManager analyticsManager, LoggerAnalyticsEventTargetOptions options = null) : base(analyticsManager)
		{
			this.Options = options;
		}
	}
}
