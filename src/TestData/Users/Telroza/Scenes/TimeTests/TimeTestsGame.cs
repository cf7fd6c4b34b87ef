/*
 * Sets up a game host that registers resource, client bootstrapper, asset bundle, web request,
 * account, service locator and time services. After injection it sets up logging, keeps the time
 * provider and starts the client bootstrapper. Once the bootstrapper succeeds, it copies the
 * server time offset from the session token into the time service. LocalTimeUtc and ServerTimeUTc
 * expose the device clock and the provider clock, and TimeTestsComponent lets scene objects
 * trigger a resync. Release builds try NLog configured from a streaming-assets file and fall back
 * to the Unity log manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Turbine;
using Turbine.Bindings;
using Turbine.Client;
using Turbine.Client.Json;
using Turbine.Client.Xml;
using Turbine.DependencyInjection;
using Turbine.Diagnostics;
using Turbine.Game;
using Turbine.IO;
using Turbine.Logging;
using Turbine.Logging.NLog;
using Turbine.Logging.Unity;
using Turbine.Net.Android;
using Turbine.Mgp;
using Turbine.Mgp.Accounts;
using Turbine.Resources;
using Turbine.Resources.Json;
using Turbine.Resources.Xml;
using Turbine.Threading.Tasks;
using Turbine.Threading.Deferrable;
using Turbine.Unity;
using Turbine.Unity.Bindings;
using Turbine.Unity.Styling;
using Turbine.IO.Compression;
using Turbine.StaticResources;
using UnityEngine;
using GameShared;
using GameClient;

namespace TestData.Users.Telroza.Scenes.TimeTests
{
	public class TimeTests : GameBase, System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// Set by InitializeLogging and used by the bootstrapper callbacks and ResyncTime.
		/// </summary>
		private Turbine.Logging.ILogger Log;
		
		/// <summary>
		/// Null until InitializeServiceReferences runs, so ServerTimeUTc cannot be read before
		/// then.
		/// </summary>
		public IDateTimeProvider DateTimeProvider { get; private set; }
		
		
		public DateTime LocalTimeUtc
		{
			get { return DateTime.UtcNow; }
		}
		
		public DateTime ServerTimeUTc
		{
			get { return DateTimeProvider.UtcNow; }
		}

		protected override void ConfigureServices(IServiceCollection services)
		{
			base.ConfigureServices(services);
			
			//Resources
			services.AddResourceDatabase();
			services.AddResourceManager((sp, options) => 
			{
				// The resource manager takes its provider from the ClientBootstrapper service, so
				// that service must be resolvable when the options are applied.
				var resourceProvider = sp.GetRequiredService<ClientBootstrapper>();
				options.ResourceProvider = resourceProvider.ResourceProvider;
			});
			services.AddResourceResidencyManager(options => 
			{
				// This is a delegate, so it is evaluated on each call: background residency is
				// allowed only while reachability is local-area network, and never when
				// UnityEnvironment is null.
				options.AllowBackgroundMakeResident = () => UnityEnvironment != null && UnityEnvironment.NetworkReachability == global::UnityEngine.NetworkReachability.ReachableViaLocalAreaNetwork;
			});
			
			//Client
			services.AddClientBootstrapperOptionsXmlFormat();
			services.AddClientBootstrapper(ConfigureClientBootstrapper);
			services.AddClientBootstrapperDependencyManager();
			
			//AssetBundling
			services.AddAssetBundleLoader();
			services.AddAssetLoader();
			services.AddAssetBundleManager();
			
			//WebRequest
			ConfigureWebRequestFactory(services);
			
			//Security
			services.AddAndroidRsaKeyProvider();
			
			//Account
			services.AddMgpAccountService(options => 
			{
				options.MaximumRequestCount = 10000;
				
				options.RetryThrottleFactory = () =>
				{
					// The random source is resolved when the factory runs, and SystemRandom is
					// used if there is no current provider or no IRandom.
					var random = Turbine.ServiceProvider.Current?.GetService<IRandom>() ?? new SystemRandom();
					return attempt => 
					{
						// Exponential backoff capped at 15 seconds: attempt 3 gives 0.25*8 = 2 s,
						// and attempt 6 gives 16, which is capped to 15. The random factor then
						// scales t.
						double t = Math.Min(15.0, 0.25 * Math.Pow(2.0, attempt));
						t *= random.NextDouble();
						return UnityDeferred.Wait(TimeSpan.FromSeconds(t));
					};
				};
				
				// The "profile" pref names another pref that holds the key name; if either key is
				// missing, the fixed default key name is used.
				if(PlayerPrefs.HasKey("profile"))
				{
					string selectedProfile = PlayerPrefs.GetString("profile");
					if(PlayerPrefs.HasKey(selectedProfile))
						options.KeyName = PlayerPrefs.GetString(selectedProfile);
					else
						options.KeyName = "GoTConquest";
					
				}
				else
				{
					options.KeyName = "GoTConquest";
				}
			});
			services.AddAnonymousAccountProvider();
			services.AddFacebookAccountProvider();
			services.AddGameCenterAccountProvider();
			services.AddWbidAccountProvider();
			
			//MGP
			services.AddMgpServiceLocatorReservation("authentication", "auth");
			services.AddMgpServiceLocatorReservation("idmap", "idmap");
			services.AddMgpServiceLocator();
			
			//Game Client
			services.Configure<RemoteInterfaceServiceOptions>(options => {});
			services.AddSingleton<RemoteInterfaceService>();
			// A forwarding registration, so ClientBootstrapperManaged and RemoteInterfaceService
			// resolve to the same singleton.
			services.AddSingleton<ClientBootstrapperManaged, RemoteInterfaceService>(p => p.GetRequiredService<RemoteInterfaceService>());
			
			//Game Shared
			services.AddSingleton<DateTimeService>();
			// Forwarding again: IDateTimeProvider resolves to the DateTimeService singleton.
			services.AddSingleton<IDateTimeProvider>(p => p.GetRequiredService<DateTimeService>());
			
			services.AddSingleton<TimeModel>();
		}

		protected override void ConfigureEditorServices(IServiceCollection services)
		{
			base.ConfigureEditorServices(services);

			services.AddEditorLogManager();
		}

		protected override void ConfigureReleaseServices(IServiceCollection services)
		{
			base.ConfigureReleaseServices(services);
			
			try
			{
				var path = Path.Combine(global::UnityEngine.Application.streamingAssetsPath, "NLog.xml");
				bool success = false;
				
				// If opening or reading the file throws, the message is logged and control falls
				// through to the Unity log manager.
				using(var reader = new StreamReader(Jar.Open(path)))
				{
					var xml = reader.ReadToEnd();
					global::UnityEngine.Debug.LogFormat("Initializing NLog from {0}", path);
					services.AddNLog().WithXmlConfiguration(path, xml);
					success = true;
				}

				// success is set only after NLog is added, so the return skips the fallback just
				// in that case.
				if(success)
					return;
			}
			catch(Exception exc)
			{
				global::UnityEngine.Debug.LogFormat("Error initializing NLog: {0}", exc.Message);
			}
			
			global::UnityEngine.Debug.Log("Adding UnityLogManager");
			services.AddUnityLogManager();
		}

		private void ConfigureClientBootstrapper(ClientBootstrapperOptions options)
		{
			//Remote resource database format
			options.RemoteResourceDatabaseFormat = AssetBinaryFormats.ResourceDatabase;
			options.RemoteResourceDatabaseFilename = AssetBinaryFormats.GetDatabaseFilenameWithVersion(options.RemoteResourceDatabaseFilename, 0);
			
			//Static resource database format
			options.StaticResourceDatabaseFormat = StaticResourceBinaryFormats.ResourceDatabase;
			options.StaticResourceDatabaseFilename = StaticResourceBinaryFormats.GetFilenameWithVersion(options.StaticResourceDatabaseFilename, 0);
			
			//Build map format
			var buildMapExtension = Path.GetExtension(options.BuildMapFilename);
			// The format is chosen by exact extension match; string.Equals is case-sensitive, so
			// ".XML" or any other extension leaves the format null.
			options.BuildMapFormat = buildMapExtension.Equals(".xml") ? (IObjectFormat<BuildMap>)ClientXmlFormats.BuildMap
				: buildMapExtension.Equals(".json") ? (IObjectFormat<BuildMap>)ClientJsonFormats.BuildMap
				: null;

			//Environment format
			var environmentExtension = Path.GetExtension(options.BuildEnvironmentFilename);
			options.BuildEnvironmentFormat = environmentExtension.Equals(".xml") ? ClientXmlFormats.Environment
				: environmentExtension.Equals(".json") ? ClientJsonFormats.Environment
				: null;

			//Resource database metadata format
			var metadataExtension = Path.GetExtension(options.ResourceDatabaseMetadataFilename);
			options.ResourceDatabaseMetadataFormat = metadataExtension.Equals(".xml") ? ResourceXmlFormats.ResourceDatabaseMetadata
				: metadataExtension.Equals(".json") ? ResourceJsonFormats.ResourceDatabaseMetadata
				: null;

			//Client version
			if(options.Version.Equals("0.0.0.0"))
				options.Version = AppInfo.Version.FullVersionString;

			//MGP-in-a-box environment override (make sure this is the last in this method!)
			var mgpInABoxFilePath = PathUtils.Combine(global::UnityEngine.Application.persistentDataPath, "mgp-in-a-box.txt");

			// The override file must hold exactly one line, the trimmed host. Because this runs
			// last, its forced version replaces any version set above.
			if(File.Exists(mgpInABoxFilePath))
			{
				var lines = File.ReadAllLines(mgpInABoxFilePath);

				if(lines.Length == 1)
				{
					options.EnvironmentNameOverride = "mgp-in-a-box";
					options.EnvironmentHostOverride = lines[0].Trim();
					options.Version = "1.0.0.0";
				}
			}
		}
		
		private void ConfigureWebRequestFactory(IServiceCollection serviceCollection)
		{
			serviceCollection.AddAndroidWebRequestFactory(options =>
			{
				options.NativeResponseBufferLength = 4096;
			});
		}
		
		#region MonoBehaviours
		
		/// <summary>
		/// This has the lowest Order of the initialization methods here. Log must be set before the
		/// bootstrapper callbacks can report errors.
		/// </summary>
		[InitializationMethod(Order = -1000)]
		protected void InitializeLogging(ILogManager logManager)
		{
			Log = logManager.GetLogger<TimeTests>();
		}

		[InitializationMethod(Order = -999)]
		protected void InitializeServiceReferences(DateTimeService dateTimeService, IDateTimeProvider dateTimeProvider)
		{
            DateTimeProvider = dateTimeProvider;
		}

		[InitializationMethod]
		protected IPromise InitializeClientBootstrapper(ClientBootstrapper clientBootstrapper, IUnityTaskScheduler unityTaskScheduler)
		{
			// Each environment initialization adds a promise to e.Promises that fills in the
			// static data version from the session token.
			clientBootstrapper.EnvironmentInitialized += (s,e) => e.Promises.Add(SetStaticDataVersion(e));
			// The callback runs on the Unity task scheduler. Success triggers a time resync, and
			// any failure is logged instead.
			return clientBootstrapper.InitializeDeferred().Always(UnityTaskScheduler, exc =>
			{
				if(exc == null)
					ResyncTime();
				else
					Log.Error("Error calling Disconnect as a result of a login error: {0}", exc);
			});
		}

		private IPromise SetStaticDataVersion(EnvironmentInitializedEventArgs eventArgs)
		{
			//Could race with logging in, but is already handled at end of authenticate due to singleton property of session token. 

			var accountService = ServiceProvider.GetRequiredService<IAccountService>();
			return accountService.GetSessionTokenDeferred().Then(UnityTaskScheduler, token =>{
				var sessionToken = token as SessionToken;
				// The static data version is copied into the event args once the session token
				// arrives.
				eventArgs.StaticDataVersion = sessionToken.StaticDataVersion;
			}).Always(UnityTaskScheduler, exc => 
			{
				if(exc != null)
					Log.Error("Failed to GetSessionTokenDeferred from accountService: {0}", exc);
			});
		}

		public void ResyncTime()
		{
			var accountService = ServiceProvider.GetRequiredService<IAccountService>() as AccountService;
			// Unlike the other callbacks, this Always passes no scheduler argument.
			accountService.GetSessionTokenDeferred().Always((token, exc) =>
			{
				var sessionToken = token as SessionToken;
				
				if(exc == null)
				{
					// The offset is nullable; when it is absent, the error is logged and the
					// current master offset is left as it was.
					if (sessionToken.ServerTimeOffset != null) 
					{
						DateTimeService.Current.SetMasterTimeOffset((TimeSpan)sessionToken.ServerTimeOffset);
						Log.Info("Set master time offset to {0}", sessionToken.ServerTimeOffset);
					} 
					else 
					{
						Log.Error("Failed to resync time. Session token server time offset was not set.");
					}
				}
				else
				{
					Log.Error("Failed to resync time: {0}", exc);
				}
			});
		}
		
		#endregion
		
		#region INotifyPropertyChanged
		
		/// <summary>
		/// Returns false and changes nothing when the default comparer finds the values equal.
		/// Otherwise it stores the new value, runs onChange with the old and new values, and only
		/// then raises PropertyChanged.
		/// </summary>
		protected virtual bool SetProperty<T>(ref T storage, T value, string propertyName, Action<T,T> onChange = null)
		{
			if(EqualityComparer<T>.Default.Equals(storage, value))
				return false;
			
			var oldValue = storage;
			storage = value;
			onChange?.Invoke(oldValue, value);
			
			this.RaisePropertyChanged(propertyName);
			
			return true;
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string propertyName)
		{
			// With no subscribers, nothing is raised.
			if(PropertyChanged != null)
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}

		protected void RaisePropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
		{
			if(PropertyChanged != null)
				PropertyChanged(this, args);
		}
		
		/// <summary>
		/// Names are raised in array order, so a name listed twice is raised twice; a null array
		/// throws.
		/// </summary>
		protected void RaisePropertyChanged(params string[] propertyNames)
		{
			if(propertyNames == null)
				throw new ArgumentNullException("propertyNames");
			
			foreach(var propertyName in propertyNames)
				RaisePropertyChanged(propertyName);
		}
		
		#endregion
	}

	public class TimeTestsComponent : GameComponent<TimeTests>
	{
		public void ResyncTime()
		{
			// Forwards to the owning game's ResyncTime so scene objects can trigger a resync.
			Game.ResyncTime();
		}
	}
}
