/*
 * Registers cloud service endpoints with the shared service locator once the client bootstrapper
 * reports its configured environment, and records how the server rates this client version. The
 * constructor takes the options (and seals them), the service reservations, the locator and an
 * optional endpoint rewriter. OnEnvironmentConfigured then walks the reservations and passes each
 * endpoint from the environment through SetServiceEndpoint. After that it sets ClientCompat from
 * the event's version data. Until that event is handled, ClientCompat holds its zero value,
 * DisabledVersion.
 */
using System;
using Turbine;
using Turbine.Mgp;
using Turbine.Client;
using Turbine.Game;
using Turbine.Net;
using Turbine.Logging;
using Turbine.Mgp.Accounts;
using Turbine.ComponentModel;
using System.Collections.Generic;

namespace GameClient
{
	/// <summary>
	/// Serves as an interface between the GameClient and the (remote) cloud services.
	/// </summary>
	public class RemoteInterfaceService : ClientBootstrapperManaged
	{
		public enum ClientCompatibility
		{
			DisabledVersion = 0,
			OutOfDateVersion = 1,
			Current = 2,
		}

		/// <summary>
		/// Held by reference and enumerated again on each environment event; each entry pairs a
		/// locator service name with the environment property key holding its endpoint.
		/// </summary>
		private IEnumerable<MgpServiceLocatorReservation> _serviceLocatorReservations;
		
		/// <summary>
		/// Every dependency except the endpoint rewriter must be non-null; with no rewriter,
		/// endpoints are used as configured.
		/// </summary>
		public RemoteInterfaceService (RemoteInterfaceServiceOptions options, IEnumerable<MgpServiceLocatorReservation> serviceLocatorReservations, ILogManager logManager, IWebRequestFactory webRequestFactory, IMgpServiceLocator serviceLocator, IAccountService accountService, IMgpServiceEndpointRewriter mgpServiceEndpointRewriter = null)
		{
			Guard.Argument.IsNotNull(options, "options");
			Guard.Argument.IsNotNull(serviceLocatorReservations, "serviceLocatorReservations");
			Guard.Argument.IsNotNull(logManager, "logManager");
			Guard.Argument.IsNotNull(webRequestFactory, "webRequestFactory");
			Guard.Argument.IsNotNull(serviceLocator, "serviceLocator");
			Guard.Argument.IsNotNull(accountService, "accountService");
			
			this.Options = options;
			this.Options.Seal();
		
			this._serviceLocatorReservations = serviceLocatorReservations;
			
			this.Log = logManager.GetLogger<RemoteInterfaceService>();
			this.WebRequestFactory = webRequestFactory;
			this.ServiceLocator = serviceLocator;
			this.AccountService = accountService;
			this.MgpServiceEndpointRewriter = mgpServiceEndpointRewriter;
		}
		
		protected RemoteInterfaceServiceOptions Options { get; private set; }
		
		protected ILogger Log { get; private set; }
		protected IWebRequestFactory WebRequestFactory { get; private set; }
		protected IMgpServiceLocator ServiceLocator { get; private set; }
		protected IAccountService AccountService { get; private set; }

		public ClientCompatibility ClientCompat { get; private set; }

		private IMgpServiceEndpointRewriter MgpServiceEndpointRewriter { get; set; }

		#region Bootstrapping event handling
		
		protected internal override void OnEnvironmentConfigured(ClientBootstrapper clientBootstrapper, EnvironmentConfiguredEventArgs args)
		{
			base.OnEnvironmentConfigured(clientBootstrapper, args);
			
			var environment = args.Environment;
			// With no environment, no endpoints are registered, but compatibility is still
			// computed from the same event.
			if (environment == null)
			{
				this.Log.Warn("No environment endpoint data; we'll be unable to set up the ServiceLocator");
			}
			else
			{
				this.Log.Info("Populating ServiceLocator from ClientBootstrapper environment");
				foreach (MgpServiceLocatorReservation serviceLocatorReservation in this._serviceLocatorReservations)
				{
					this.SetServiceEndpoint(serviceLocatorReservation.ServiceName, serviceLocatorReservation.EnvironmentKey, environment);
				}
			}

			ClientCompat = GetClientCompatiblity(args);
		}

		/// <summary>
		/// Disabled takes precedence over the update flag: a disabled version with MustUpdate set
		/// still yields DisabledVersion, an enabled one with MustUpdate yields OutOfDateVersion,
		/// otherwise Current.
		/// </summary>
		private ClientCompatibility GetClientCompatiblity(EnvironmentConfiguredEventArgs args)
		{
			if(args.IsVersionEnabled == false)
			{
				return ClientCompatibility.DisabledVersion;
			}
			else
			{
				if(((ServerGameVersionFlags)args.VersionFlags & ServerGameVersionFlags.MustUpdate) == ServerGameVersionFlags.MustUpdate)
				{
					return ClientCompatibility.OutOfDateVersion;
				}
				else
				{
					return ClientCompatibility.Current;
				}
			}
		}

		private void SetServiceEndpoint(string serviceName, string environmentKey, BuildMapEnvironment environment)
		{
			string serviceEndpoint;
			// A missing key and an empty value are treated alike: the service is skipped with a
			// warning and whatever the locator held for it stays.
			if (!environment.Properties.TryGetValue(environmentKey, out serviceEndpoint) || String.IsNullOrEmpty(serviceEndpoint))
			{
				this.Log.Warn("No endpoint found for service \"{0}\" (environment ID: \"{1}\")", serviceName, environmentKey);
				return;
			}
			
			if (this.MgpServiceEndpointRewriter != null)
			{
				var originalServiceEndpoint = serviceEndpoint;
				serviceEndpoint = this.MgpServiceEndpointRewriter.RewriteEndpoint(serviceEndpoint);
				// The rewriter may return the endpoint unchanged; only an actual change is logged.
				if (originalServiceEndpoint != serviceEndpoint)
				{
					Log.Info("Rewrote endpoint \"{0}\" to \"{1}\"", originalServiceEndpoint, serviceEndpoint);
				}
			}

			// Every stored endpoint ends in a slash, e.g. "svc/api" becomes "svc/api/", while one
			// already ending in a slash is kept as is.
			if (!serviceEndpoint.EndsWith("/"))
			{
				serviceEndpoint = String.Format("{0}/", serviceEndpoint);
			}
			
			this.Log.Trace("Setting service \"{0}\" endpoint: {1}", serviceName, serviceEndpoint);
			// System.Uri throws UriFormatException here for a string that is not an absolute URI.
			this.ServiceLocator[serviceName] = new System.Uri(serviceEndpoint);
		}

		#endregion

		#region General Methods
		
		public bool HasNetworkConnection()
		{
			// Carrier and local-area reachability both count as connected; only NotReachable gives
			// false.
			return (UnityEngine.Application.internetReachability == UnityEngine.NetworkReachability.NotReachable) ? false : true;
		}
		
		#endregion
	}
}
