/*
 * Boots the client by resolving which build version and environment it belongs to, then loading
 * its resource databases and assembling the resource providers that serve content.
 * InitializeDeferred drives one promise chain: it records the launch type, may clear the web
 * cache, starts pack extraction, downloads and parses the build map, raises the configuration and
 * environment events, downloads the environment, settles the resource and static resource URIs,
 * populates the shared editable resource database, and finally installs a provider chain into
 * ManagedResourceProvider. Properties such as Version, Environment, ResourceUri and the
 * remoteResourceSet field are written by earlier steps and read by later ones, so the steps must
 * keep this order. Profile captures bracket each stage and are released on success or failure.
 */
namespace Turbine.Client {
	using System;
	using System.IO;
	using System.Linq;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	using Turbine.Client;
	using Turbine.Collections;
	using Turbine.Diagnostics;
	using Turbine.Logging;
	using Turbine.Net;
	using Turbine.IO;
	using Turbine.Resources;
	using Turbine.Resources.ResourceProviders.Filtered;
	using Turbine.Resources.ResourceProviders.Jar;
	using Turbine.Resources.ResourceProviders.Managed;
	using Turbine.Resources.ResourceProviders.Physical;
	using Turbine.StaticResources;
	using Turbine.Threading.Deferrable;
	using Turbine.Threading.Tasks;
	using Turbine.Unity;
	using UnityEngine;
	using ILogger = Turbine.Logging.ILogger;

	public class ClientBootstrapper {
		/// <summary>
		/// Profile region ids, one per stage. The dotted names form a hierarchy, so a nested
		/// capture such as Buildmap.Download is reported under its parent Buildmap region.
		/// </summary>
		private static readonly ProfileRegionId InitializeProfileRegion = ProfileRegionId.Create<ClientBootstrapper>("Initialization");
		private static readonly ProfileRegionId ExtractResourcePacksProfileRegion = ProfileRegionId.Create<ClientBootstrapper>("Initialization.ExtractResourcePacks");

		private static readonly ProfileRegionId BuildMapProfileRegion = ProfileRegionId.Create<ClientBootstrapper>("Initialization.Buildmap");
		private static readonly ProfileRegionId BuildMapDownloadProfileRegion = ProfileRegionId.Create<ClientBootstrapper>("Initialization.Buildmap.Download");
		private static readonly ProfileRegionId BuildMapParseProfileRegion = ProfileRegionId.Create<ClientBootstrapper>("Initialization.Buildmap.Parse");
		private static readonly ProfileRegionId BuildMapPostProcessingProfileRegion = ProfileRegionId.Create<ClientBootstrapper>("Initialization.Buildmap.PostProcessing");

		private static readonly ProfileRegionId EnvironmentProfileRegion = ProfileRegionId.Create<ClientBootstrapper>("Initialization.Environment");
		private static readonly ProfileRegionId EnvironmentConfigureProfileRegion = ProfileRegionId.Create<ClientBootstrapper>("Initialization.Environment.Configure");
		private static readonly ProfileRegionId EnvironmentDownloadProfileRegion = ProfileRegionId.Create<ClientBootstrapper>("Initialization.Environment.Download");
		private static readonly ProfileRegionId EnvironmentParseProfileRegion = ProfileRegionId.Create<ClientBootstrapper>("Initialization.Environment.Parse");
		private static readonly ProfileRegionId EnvironmentClientInitializationProfileRegion = ProfileRegionId.Create<ClientBootstrapper>("Initialization.Environment.ClientInitialization");
		private static readonly ProfileRegionId EnvironmentPostProcessingProfileRegion = ProfileRegionId.Create<ClientBootstrapper>("Initialization.Environment.PostProcessing");

		private static readonly ProfileRegionId ResourceDatabaseCheckLocalProfileRegion = ProfileRegionId.Create<ClientBootstrapper>("Initialization.ResourceDatabase.CheckLocal");
		private static readonly ProfileRegionId ResourceDatabaseConnectProfileRegion = ProfileRegionId.Create<ClientBootstrapper>("Initialization.ResourceDatabase.Connect");
		private static readonly ProfileRegionId ResourceDatabaseBufferProfileRegion = ProfileRegionId.Create<ClientBootstrapper>("Initialization.ResourceDatabase.Buffer");
		private static readonly ProfileRegionId ResourceDatabaseLoadProfileRegion = ProfileRegionId.Create<ClientBootstrapper>("Initialization.ResourceDatabase.Load");
		private static readonly ProfileRegionId ResourceDatabaseUpdateCacheInfoProfileRegion = ProfileRegionId.Create<ClientBootstrapper>("Initialization.ResourceDatabase.UpdateCacheInfo");

		private static readonly ProfileRegionId StaticResourceDatabaseConnectProfileRegion = ProfileRegionId.Create<ClientBootstrapper>("Initialization.StaticResourceDatabase.Connect");
		private static readonly ProfileRegionId StaticResourceDatabaseBufferProfileRegion = ProfileRegionId.Create<ClientBootstrapper>("Initialization.StaticResourceDatabase.Buffer");
		private static readonly ProfileRegionId StaticResourceDatabaseLoadProfileRegion = ProfileRegionId.Create<ClientBootstrapper>("Initialization.StaticResourceDatabase.Load");

		private static readonly ProfileRegionId InitializeResourceProviderProfileRegion = ProfileRegionId.Create<ClientBootstrapper>("Initialization.ResourceProvider.Create");
		private static readonly ProfileRegionId InitializeLocalResourceProviderProfileRegion = ProfileRegionId.Create<ClientBootstrapper>("Initialization.ResourceProvider.CreateLocal");
		private static readonly ProfileRegionId InitializeCompositeResourceProviderProfileRegion = ProfileRegionId.Create<ClientBootstrapper>("Initialization.ResourceProvider.CreateComposite");

		private static readonly ProfileRegionId InitializedProfileRegion = ProfileRegionId.Create<ClientBootstrapper>("Initialization.InitializedEvent");

		/// <summary>
		/// Metadata of the remote resource database, read during resource database loading. Its
		/// CreatedOn is compared with local and cached metadata, and CreateLocalResourceProviders
		/// later reads it to skip local databases the remote one supersedes. It is reset to null at
		/// the start of each database load.
		/// </summary>
		private Turbine.Resources.ResourceDatabaseMetadata remoteResourceSet;
		/// <summary>
		/// Disk cache for bootstrap downloads (build map, environment, static database), built in
		/// the constructor. InitializeDeferred clears it whenever the launch is not Normal.
		/// </summary>
		private WebCache webCache;
		/// <summary>
		/// In-flight initialization; concurrent InitializeDeferred callers get this same promise.
		/// The final Always step clears it so that a later call starts a fresh run.
		/// </summary>
		private IPromise activeInitializePromise;

		/// <summary>
		/// Token in the static resource URI that is replaced with the static data version supplied
		/// by EnvironmentInitialized handlers.
		/// </summary>
		private string StaticDataVersionPlaceHolder = "{StaticDataVersion}";
		/// <summary>
		/// File under PersistentDataPath holding the Options.Version of the last launch;
		/// DetectVersionChanges reads it and then overwrites it.
		/// </summary>
		private string CurrentBinaryVersionTokenFile = "Application.current-version";

		private ILogManager LogManager { get; }
		private ILogger Logger { get; }

		public ClientBootstrapperOptions Options { get; }
		public IWebRequestFactory WebRequestFactory { get; }
		public IResourceDatabase ResourceDatabase { get; }
		public IClientBootstrapperResourceDatabaseLoader ResourceDatabaseLoader { get; }
		public IResourcePackExtractor ResourcePackExtractor { get; }
		public IUnityTaskScheduler UnityTaskScheduler { get; }
		public IUnityEnvironment UnityEnvironment { get; }

		/// <summary>
		/// Stable indirection handed out through ResourceProvider. Its Target is set to null when
		/// initialization starts and set to the assembled provider at the end of
		/// InitializeResourceProviderDeferred.
		/// </summary>
		protected ManagedResourceProvider ManagedResourceProvider { get; } = new ManagedResourceProvider();

		public IResourceProvider ResourceProvider => ManagedResourceProvider.Value;
		public bool IsInitialized { get; private set; }

		public BuildMapVersion Version { get; private set; }
		public BuildMapEnvironment Environment { get; private set; }
		public BuildEnvironment EnvironmentDetails { get; private set; }
		public Device ActiveDevice { get; private set; }

		public Uri ResourceUri { get; private set; }
		public Uri StaticResourceUri { get; private set; }
		public Uri ResourceFallbackUri {
			get {
				var platform = UnityEnvironment.Platform;

				if (platform == RuntimePlatform.Android) {
					return new Uri($"{UnityEnvironment.StreamingAssetsPath}/");
				} else {
					return new Uri($"file://{(UnityEnvironment.StreamingAssetsPath.StartsWith("/") ? "" : "/")}{UnityEnvironment.StreamingAssetsPath}/");
				}
			}
		}
		public Uri StaticResourceFallbackUri {
			get {
				var platform = UnityEnvironment.Platform;

				if (platform == RuntimePlatform.IPhonePlayer || platform == RuntimePlatform.Android) {
					return null;
				} else {
					return new Uri($"file://{UnityEnvironment.DataPath}{"/"}{"StaticData"}/");
				}
			}
		}

		public Uri EnvironmentEndpoint { get; private set; }
		private IProfiler Profiler { get; set; }

		public LaunchType LaunchType { get; private set; }

		public event EventHandler<InitializationErrorEventArgs> InitializationError;
		/// <summary>
		/// Logs the error, with the exception text when there is one, and then raises
		/// InitializationError. The Catch step of the initialization chain calls this before
		/// rethrowing.
		/// </summary>
		private void OnInitializationError(InitializationErrorEventArgs args) {
			if (args.Exception == null) {
				this.Logger.Error("Initialization error: {0}", args.Error);
			} else {
				this.Logger.Error("Initialization error: {0}\n\n{1}\n", args.Error, args.Exception);
			}
			this.InitializationError?.Invoke(this, args);
		}

		public event EventHandler<EnvironmentConfiguredEventArgs> EnvironmentConfigured;
		/// <summary>
		/// Subscribers run inside the Environment.Configure capture, so their time is measured as
		/// part of that stage. No capture is opened when there are no subscribers.
		/// </summary>
		private void OnEnvironmentConfigured(EnvironmentConfiguredEventArgs args) {
			var h = this.EnvironmentConfigured;
			if (h != null) {
				using (this.Profiler.Capture(ClientBootstrapper.EnvironmentConfigureProfileRegion)) {
					h(this, args);
				}
			}
		}

		public event EventHandler<EnvironmentInitializedEventArgs> EnvironmentInitialized;
		/// <summary>
		/// Handlers may add promises and a StaticDataVersion to the args.
		/// InitializeEnvironmentDeferred waits on those promises, and environment post-processing
		/// reads StaticDataVersion.
		/// </summary>
		private void OnEnvironmentInitialized(EnvironmentInitializedEventArgs args) {
			this.EnvironmentInitialized?.Invoke(this, args);
		}

		public event EventHandler<EventArgs> Initialized;
		/// <summary>
		/// Runs on the Unity task scheduler after IsInitialized is set. Handler time is measured in
		/// the InitializedEvent region.
		/// </summary>
		private void OnInitialized(EventArgs args) {
			var h = this.Initialized;
			if (h != null) {
				using (this.Profiler.Capture(ClientBootstrapper.InitializedProfileRegion)) {
					h(this, args);
				}
			}
		}

		public event EventHandler<EventArgs> UnsupportedDeviceDetected;
		/// <summary>
		/// Raised from ParseEnvironment when the selected device mapping is not supported;
		/// ResourceUri is then not built from that mapping.
		/// </summary>
		private void OnUnsupportedDeviceDetected(EventArgs args) {
			this.UnsupportedDeviceDetected?.Invoke(this, args);
		}

		/// <summary>
		/// Checks up front that every format and the resolver in the options are set, that
		/// TempDirectory is non-empty, and that the resource database is editable, so later stages
		/// can use them without rechecking. Only the two extension points and the log manager and
		/// profiler are optional.
		/// </summary>
		public ClientBootstrapper(
			ClientBootstrapperOptions options,
			IWebRequestFactory webRequestFactory,
			IResourceDatabase resourceDatabase,
			IUnityTaskScheduler unityTaskScheduler,
			IUnityEnvironment unityEnvironment,
			IClientBootstrapperResourceDatabaseLoader resourceDatabaseLoader = null,
			IResourcePackExtractor resourcePackExtractor = null,
			ILogManager logManager = null,
			IProfiler profiler = null
		) {
			Guard.Argument.IsNotNull(options, nameof(options));
			Guard.Argument.IsNotNull(webRequestFactory, nameof(webRequestFactory));
			Guard.Argument.IsNotNull(resourceDatabase, nameof(resourceDatabase));
			Guard.Argument.IsAssignableTo<IEditableResourceDatabase>(resourceDatabase, nameof(resourceDatabase));
			Guard.Argument.IsNotNull(unityTaskScheduler, nameof(unityTaskScheduler));
			Guard.Argument.IsNotNull(unityEnvironment, nameof(unityEnvironment));
			Guard.Argument.IsNotNull(options.BuildEnvironmentFormat, nameof(options), "Build environment format was not set in the client bootstrapper options.");
			Guard.Argument.IsNotNull(options.BuildMapFormat, nameof(options), "Build map format was not set in the client bootstrapper options.");
			Guard.Argument.IsNotNull(options.RemoteResourceDatabaseFormat, nameof(options), "Resource database format was not set in the client bootstrapper options.");
			Guard.Argument.IsNotNull(options.ResourceDatabaseFormatResolver, nameof(options), "Resource database format resolver was not set in the client bootstrapper options.");
			Guard.Argument.IsNotNull(options.ResourceDatabaseMetadataFormat, nameof(options), "Resource database metadata format was not set in the client bootstrapper options.");
			Guard.Argument.IsNotNull(options.StaticResourceDatabaseFormat, nameof(options), "Static resource database format was not set in the client bootstrapper options.");
			Guard.Argument.IsNotNullOrEmpty(options.TempDirectory, nameof(options), "ClientBootstrapper temp directory must be set.");

			this.Options = options;
			this.WebRequestFactory = webRequestFactory;
			this.ResourceDatabase = resourceDatabase;
			this.UnityTaskScheduler = unityTaskScheduler;
			this.UnityEnvironment = unityEnvironment;
			this.ResourceDatabaseLoader = resourceDatabaseLoader;
			this.ResourcePackExtractor = resourcePackExtractor;
			this.LogManager = logManager ?? Turbine.Logging.LogManager.Current;
			// With no log manager given and no current one, logging goes to NullLogger.
			this.Logger = this.LogManager?.GetLogger<ClientBootstrapper>() ?? NullLogger.Instance;
			this.Profiler = profiler;

			// Cache entries are named from the last path segment only: a request for
			// .../env/BuildMap.json is stored as Bootstrap/BuildMap.json under
			// PersistentDataPath/TempDirectory. Two URLs that end in the same file name therefore
			// share one cache entry.
			this.webCache = new WebCache(new WebCacheOptions {
				CacheDirectory = Path.Combine(this.UnityEnvironment.PersistentDataPath, this.Options.TempDirectory),
				CacheNameGenerator = uri => {
					var resourceDatabaseName = Path.GetFileName(uri.LocalPath);
					return Path.Combine("Bootstrap", resourceDatabaseName);
				}
			});
		}

		/// <summary>
		/// Starts or joins initialization. State from any earlier run is cleared first. Failures at
		/// any stage raise InitializationError and reject the returned promise; success sets
		/// IsInitialized and raises Initialized on the Unity scheduler.
		/// </summary>
		public IPromise InitializeDeferred() {
			if (this.activeInitializePromise != null) {
				return this.activeInitializePromise;
			}

			// This whole-run capture is disposed only in the final Always step.
			var initializationProfileCapture = this.Profiler.Capture(ClientBootstrapper.InitializeProfileRegion);

			// Clearing these values first keeps a re-run from mixing in results of an earlier run.
			// ResourceProvider has no target until the new chain is installed.
			this.IsInitialized = false;
			this.Version = null;
			this.Environment = null;
			this.EnvironmentEndpoint = null;
			this.EnvironmentDetails = null;
			this.ActiveDevice = null;
			this.ResourceUri = null;
			this.StaticResourceUri = null;
			this.ManagedResourceProvider.Target = null;

			// One args instance is shared. InitializeEnvironmentDeferred passes it to the
			// handlers, and the post-processing step later reads the StaticDataVersion they set.
			var environmentInitializedEventArgs = new EnvironmentInitializedEventArgs(null, null);
			// Declared outside the lambdas so the final Always step can release whichever stage
			// captures were opened before a failure.
			IDisposable buildMapCapture = null;
			IDisposable environmentCapture = null;

			// Must run before the cache clear and pack extraction below, because both read
			// LaunchType.
			DetectVersionChanges();

			// On Install or Update, cached bootstrap responses fetched by an earlier binary are
			// discarded.
			if (this.LaunchType != LaunchType.Normal) {
				this.webCache.Clear();
			}

			// Extraction starts here and runs alongside the build map download. The chain only
			// waits for it together with the environment stages.
			var extractResourcePacksPromise = this.ExtractEmbeddedResourcePacksDeferred();

			buildMapCapture = this.Profiler.Capture(ClientBootstrapper.BuildMapProfileRegion);

			this.activeInitializePromise = this.
				LoadBuildMapDeferred().ThenWaitFor(() => {
					using (this.Profiler.Capture(ClientBootstrapper.BuildMapPostProcessingProfileRegion)) {
						// A disabled version stops the chain; the exception reaches the Catch
						// step, which raises InitializationError.
						if (!this.Version.IsEnabled) {
							this.Logger.Error($"The client version \"{this.Options.Version}\" is currently disabled and the client bootstrapper process will now end.");
							throw new VersionNotEnabledException(this.Options.Version);
						}

						// Caching counts as off when UseCache is explicitly false, or when it is
						// unset and the environment's UseCache property is false (a missing
						// property counts as true). Because && binds tighter than ||, these are
						// two alternative conditions. Only in that case, and only with
						// ForceAssetBundleCacheFlush, are Unity's asset bundle cache and the
						// resource cache directory wiped.
						if (this.Options.UseCache.HasValue && this.Options.UseCache.Value == false
							|| !this.Options.UseCache.HasValue && (this.Environment?.GetPropertyAsBool("UseCache", true) == false)) {
							if (this.Options.ForceAssetBundleCacheFlush) {
								this.Logger.Info("Clearing local asset bundle cache.");
								Caching.CleanCache();

								if (!string.IsNullOrEmpty(this.Options.CacheDirectory)) {
									DirectoryUtils.RemoveDirectory(Path.Combine(this.UnityEnvironment.PersistentDataPath, this.Options.CacheDirectory), true);
								}
							}
						}
					}

					buildMapCapture.Dispose();

					environmentCapture = this.Profiler.Capture(ClientBootstrapper.EnvironmentProfileRegion);
					// Subscribers see the version flags and the environment before the environment
					// file is downloaded.
					this.OnEnvironmentConfigured(new EnvironmentConfiguredEventArgs(this.Version.IsEnabled, this.Version.Flags, this.Environment));

					// The handler promises, the environment download and pack extraction run in
					// parallel. The chain continues only when all three have settled, and a
					// failure in any of them fails the chain.
					return Deferred.WhenAll(
						this.InitializeEnvironmentDeferred(environmentInitializedEventArgs),
						this.LoadEnvironmentDeferred(),
						extractResourcePacksPromise
					);
				})
				.Then(() => {
					// Settles the final URIs. For ResourceUri, the options value wins over the one
					// ParseEnvironment built from the device mapping, and ResourceFallbackUri is
					// used only when both are absent.
					using (this.Profiler.Capture(ClientBootstrapper.EnvironmentPostProcessingProfileRegion)) {
						if (this.Options.ResourceUri != null) {
							this.ResourceUri = this.Options.ResourceUri;
						}

						if (this.ResourceUri == null) {
							this.ResourceUri = this.ResourceFallbackUri;
						}

						if (this.ResourceUri == null) {
							throw new ClientBootstrapperException("Failed to determine valid AssetBundleBaseUri.");
						}

						// For StaticResourceUri the order differs: a non-empty StaticData value
						// from the build map environment overrides the options value, and the
						// fallback applies only when both are missing.
						if (this.Options.StaticResourceUri != null) {
							this.StaticResourceUri = this.Options.StaticResourceUri;
						}

						if (this.Environment != null) {
							var staticData = this.Environment.StaticData;
							if (!string.IsNullOrEmpty(staticData)) {
								this.StaticResourceUri = new Uri(staticData);
							}
						}

						if (this.StaticResourceUri == null) {
							this.StaticResourceUri = this.StaticResourceFallbackUri;
						}

						// If the URI contains the placeholder and the version is blank,
						// initialization fails. If a version is given but there is no placeholder,
						// only a warning is logged. For example, .../static/{StaticDataVersion}
						// with version 42 becomes .../static/42/.
						if (this.StaticResourceUri != null) {
							var isStaticDataVersionBlank = string.IsNullOrEmpty(environmentInitializedEventArgs.StaticDataVersion);

							if (this.StaticResourceUri.OriginalString.CaseInsensitiveContains(this.StaticDataVersionPlaceHolder)) {
								if (isStaticDataVersionBlank) {
									throw new ClientBootstrapperException($"The static resource uri \"{this.StaticResourceUri}\" contains the static data substitution variable but the static data version was not specified by the game.");
								}

								var substitutedUriString = this.StaticResourceUri.OriginalString.Replace(this.StaticDataVersionPlaceHolder, environmentInitializedEventArgs.StaticDataVersion);
								this.StaticResourceUri = new Uri(substitutedUriString);
								// The trailing slash makes later relative resolution append the
								// database filename rather than replace the version segment.
								this.StaticResourceUri = this.StaticResourceUri.EnsureTrailingSlash();
							} else if (!isStaticDataVersionBlank) {
								this.Logger.Warn("A static data version was provided: {0}, but the placeholder variable '{1}' was not found within the Uri: {2}", environmentInitializedEventArgs.StaticDataVersion, this.StaticDataVersionPlaceHolder, this.StaticResourceUri.OriginalString);
							}
						}

						// A missing static URI is only a warning; the static database load and the
						// static web provider are then skipped.
						if (this.StaticResourceUri == null) {
							var message = "Failed to determine valid StaticResourceUri.";
							this.Logger.Warn(message);
						}

						this.Logger.Info("Resource URI: {0}", this.ResourceUri?.ToString() ?? "(unset)");
						this.Logger.Info("Static Resource URI: {0}", this.StaticResourceUri?.ToString() ?? "(unset)");
					}

					// Closed here on success; on failure the final Always step disposes it
					// instead.
					environmentCapture.Dispose();
				}).
				ThenWaitFor(() => this.InitializeResourceDatabaseDeferred()).
				ThenWaitFor(() => this.InitializeResourceProviderDeferred()).
				ThenResumeOn(this.UnityTaskScheduler).
				Then(() => {
					// Set only after the resource databases are loaded and the provider chain is
					// installed.
					this.IsInitialized = true;
					this.OnInitialized(EventArgs.Empty);
				}).
				Catch((Exception exc) => {
					// The error is reported and then rethrown, so callers of the returned promise
					// also see the failure.
					this.OnInitializationError(new InitializationErrorEventArgs(exc.Message, exc));
					exc.RethrowUnpackedException();
				}).
				Always((Exception exc) => {
					// Runs on success and on failure. Clearing activeInitializePromise lets the
					// caller retry initialization.
					initializationProfileCapture.SafeDispose();
					buildMapCapture.SafeDispose();
					environmentCapture.SafeDispose();
					this.activeInitializePromise = null;
				});

			return this.activeInitializePromise;
		}

		/// <summary>
		/// A missing token file means Install, and content that differs from Options.Version means
		/// Update; otherwise the launch is Normal. For example, token 1.2.0 with version 1.3.0
		/// gives Update. The comparison is an exact string match. The token is rewritten with the
		/// current version on every launch, so the next launch of the same binary is Normal.
		/// </summary>
		private void DetectVersionChanges() {
			var versionFile = PathUtils.Combine(this.UnityEnvironment.PersistentDataPath, CurrentBinaryVersionTokenFile);
			this.LaunchType = LaunchType.Normal;

			if (!File.Exists(versionFile)) {
				this.LaunchType = LaunchType.Install;
				this.Logger.Info("Application installed. Token file does not exist.");
			} else {
				var currentCachedVersion = File.ReadAllText(versionFile);
				if (!Options.Version.Equals(currentCachedVersion)) {
					this.LaunchType = LaunchType.Update;
					this.Logger.Info("Application version has changed. Token file version of {0} does not match application version {1}.", currentCachedVersion, this.Options.Version);
				}
			}

			File.WriteAllText(versionFile, this.Options.Version);
		}

		/// <summary>
		/// Raises EnvironmentInitialized synchronously. When handlers add no promises, it returns
		/// success at once. Otherwise it waits for all of them and releases the capture when they
		/// settle. A handler exception is turned into a rejected promise instead of escaping
		/// synchronously into the WhenAll call in InitializeDeferred.
		/// </summary>
		private IPromise InitializeEnvironmentDeferred(EnvironmentInitializedEventArgs environmentInitializedEventArgs) {
			var environmentClientInitializationProfileCapture = this.Profiler.Capture(ClientBootstrapper.EnvironmentClientInitializationProfileRegion);
			try {
				this.OnEnvironmentInitialized(environmentInitializedEventArgs);
				if (environmentInitializedEventArgs.Promises?.Count == 0) {
					environmentClientInitializationProfileCapture.Dispose();
					return Promise.Success;
				}

				return Deferred.
					WhenAll(environmentInitializedEventArgs.Promises).
					Always((Exception exc) => {
						environmentClientInitializationProfileCapture.Dispose();
					});
			} catch (Exception exc) {
				environmentClientInitializationProfileCapture.Dispose();
				return Promise.FromException(exc);
			}
		}

		private IPromise ExtractEmbeddedResourcePacksDeferred() {
			if (this.Options.EmbeddedResourcePacks == null) {
				return Promise.Success;
			}

			if (this.Options.ForceResourcePackExtraction) {
				Logger.Info("Client bootstrapper force resource pack extraction option set. Forcing extraction of resource packs.");
			} else if (this.Options.Version.Equals("0.0.0.0")) {
				Logger.Info("Version is sentinel value of 0.0.0.0. Forcing extraction of resource packs.");
			} else if (this.LaunchType != LaunchType.Normal) {
				Logger.Info("The application version is either new or changed. Extracting resource packs.");
			} else if (this.UnityEnvironment.IsEditor) {
				Logger.Info("In editor. Skipping extraction of resource packs.");
				return Promise.Success;
			} else {
				return Promise.Success;
			}

			return Deferred.
				StartOnThreadPool(delegate {
					using (this.Profiler.Capture(ClientBootstrapper.ExtractResourcePacksProfileRegion)) {
						var resourcePackExtractor = this.ResourcePackExtractor ?? new DefaultResourcePackExtractor(this.LogManager);
						foreach (var embeddedResourcePack in this.Options.EmbeddedResourcePacks) {
							resourcePackExtractor.ExtractResourcePack(
								embeddedResourcePack,
								this.UnityEnvironment.PersistentDataPath,
								this.Options.CacheDirectory,
								this.Options.ResourceDatabaseFilename
							);
						}
					}
				});
		}

		/// <summary>
		/// Without a bootstrap URL, this builds an enabled local version with environment
		/// &lt;Local&gt; and leaves Environment null. EnvironmentEndpoint then stays null, so
		/// LoadEnvironmentDeferred skips its download.
		/// </summary>
		private IPromise LoadBuildMapDeferred() {
			if (!this.Options.UseBootstrapUrl || this.Options.BootstrapUrl == null) {
				this.Version = new BuildMapVersion(
					id: "<Local>",
					environment: "<Local>",
					build: string.Empty,
					description: "Auto generated local version.",
					enabled: true,
					flags: BuildMapVersionFlags.None
				);

				if (!this.Options.UseBootstrapUrl) {
					this.Logger.Info("Client Bootstrapper configured to not use a bootstrap URL.");
				} else {
					this.Logger.Info("Client Bootstrapper endpoint has not been set.");
				}

				return Promise.Success;
			}

			var downloadBuildMapCapture = this.Profiler.Capture(ClientBootstrapper.BuildMapDownloadProfileRegion);
			// Standard relative Uri resolution: a base of .../boot/ gives .../boot/BuildMap.json,
			// but a base of .../boot without a trailing slash gives .../BuildMap.json.
			var buildMapUrl = new Uri(this.Options.BootstrapUrl, this.Options.BuildMapFilename);
			var webRequest = this.
				WebRequestFactory.
				Create(buildMapUrl).
				WithCache(this.webCache);

			this.Logger.Info("Loading BuildMap from: {0}", buildMapUrl);
			return webRequest.
				GetResponseStreamDeferred().
				Then((Stream stream) => {
					downloadBuildMapCapture.Dispose();
					this.ParseBuildMap(stream);
				}).
				Catch((Exception exc) => {
					downloadBuildMapCapture.Dispose();
					throw new ClientBootstrapperException($"Failed to load buildmap from {buildMapUrl}:\n\n{exc}", exc);
				});
		}

		/// <summary>
		/// The version is chosen in this order: EnvironmentNameOverride, flagged Override; an entry
		/// whose Id equals Options.Version; the first wildcard entry in build map order that
		/// matches it; a synthesized Override version mapped to DefaultEnvironmentName. If none of
		/// these applies, parsing throws. Parse failures are logged and rethrown unchanged.
		/// </summary>
		private void ParseBuildMap(Stream buildMapStream) {
			using (this.Profiler.Capture(ClientBootstrapper.BuildMapParseProfileRegion)) {
				Guard.Argument.IsNotNull(buildMapStream, nameof(buildMapStream));
				Guard.State.IsNotNull(this.Options.BuildMapFormat, "Buildmap format was not specified in the clientbootstap options.");

				BuildMap buildMap = null;
				try {
					buildMap = this.Options.BuildMapFormat.Read(null, buildMapStream);
				} catch (Exception exc) {
					this.Logger.Error("Failed to load build map:\n\n{0}\n", exc);
					throw;
				}

				if (!string.IsNullOrEmpty(this.Options.EnvironmentNameOverride)) {
					this.Version = new BuildMapVersion(
						id: this.Options.Version,
						environment: this.Options.EnvironmentNameOverride,
						build: string.Empty,
						description: $"Version override mapped to {this.Options.EnvironmentNameOverride}",
						enabled: true,
						flags: BuildMapVersionFlags.Override
					);
				} else {
					var version = buildMap
						.Versions.Where(v => v.Id.Equals(this.Options.Version))
						.FirstOrDefault();

					if (version == null) {
						foreach (var v in buildMap.Versions.Where(version => version.Id.ContainsWildcardPatterns())) {
							if (this.Options.Version.MatchWildcard(v.Id)) {
								version = v;
								break;
							}
						}

						if (version != null) {
							this.Logger.Info("Found version \"{0}\" matched by version regex \"{1}\".", this.Options.Version, version.Id);
						}
					}

					if (version == null) {
						if (string.IsNullOrEmpty(this.Options.DefaultEnvironmentName)) {
							throw new ClientBootstrapperException($"Failed to find a matching version for {this.Options.Version} in the build map and no DefaultEnvironmentName was specified.");
						} else {
							version = new BuildMapVersion(
								id: this.Options.Version,
								environment: this.Options.DefaultEnvironmentName,
								build: string.Empty,
								description: $"Version {this.Options.Version} defaulting to {this.Options.DefaultEnvironmentName}",
								enabled: true,
								flags: BuildMapVersionFlags.Override
							);
						}
					}

					this.Version = version;
				}

				// The environment is looked up by the chosen version's environment name, falling
				// back to DefaultEnvironmentName. Parsing throws if neither exists, so Environment
				// is non-null from here on.
				this.Environment = buildMap
					.Environments.Where(e => e.Id.Equals(this.Version.Environment))
					.FirstOrDefault();

				if (this.Environment == null) {
					if (string.IsNullOrEmpty(this.Options.DefaultEnvironmentName)) {
						this.Logger.Info("Build environment \"{0}\" was not found in the build map.", this.Version.Environment);
						throw new ClientBootstrapperException($"Failed to locate environment \"{this.Version.Environment}\" in the build map.");
					} else {
						this.Environment = buildMap
							.Environments.Where(e => e.Id.Equals(this.Options.DefaultEnvironmentName))
							.FirstOrDefault();

						if (this.Environment != null) {
							this.Logger.Info("Build environment \"{0}\" was not found in the build map. Defaulting to \"{1}\".", this.Version.Environment, this.Options.DefaultEnvironmentName);
						} else {
							this.Logger.Info("Build environment \"{0}\" was not found and the default \"{1}\" was not found in the build map.", this.Version.Environment, this.Options.DefaultEnvironmentName);
							throw new ClientBootstrapperException($"Failed to locate environment \"{this.Version.Environment}\" or \"{this.Options.DefaultEnvironmentName}\" in the build map.");
						}
					}
				}

				// Endpoints are rewritten only when a host override is set and the name override
				// equals this one value, ignoring case. RewriteEndpoints is applied to the
				// environment object taken from the parsed build map.
				if (this.Environment != null
					&& !string.IsNullOrEmpty(this.Options.EnvironmentHostOverride)
					&& string.Equals(this.Options.EnvironmentNameOverride,"mgp-in-a-box", StringComparison.OrdinalIgnoreCase)) {
					Logger.Info("Redirecting to mgp-in-a-box on host\"{0}\".", this.Options.EnvironmentHostOverride);
					this.Environment.RewriteEndpoints(this.Options.EnvironmentHostOverride);
				}

				this.Logger.Info("Client version \"{0}\" has flags \"{1}\" and mapped to environment \"{2}\" in the build map.", this.Options.Version, this.Version.Flags, this.Environment.Id);
				// EnvironmentEndpoint stays null when the environment has no config URL, and
				// LoadEnvironmentDeferred then skips the download.
				if (this.Environment.EnvironmentConfig != null) {
					this.EnvironmentEndpoint = new Uri(this.Environment.EnvironmentConfig);
				}
			}
		}

		/// <summary>
		/// EnvironmentEndpoint is non-null only when ParseBuildMap found an environment, so
		/// Environment is non-null past the first check. A missing endpoint or content URL resolves
		/// successfully without downloading; outside the editor this is logged as an error. Parsing
		/// continues on the Unity task scheduler, so ParseEnvironment and any
		/// UnsupportedDeviceDetected handlers run there.
		/// </summary>
		private IPromise LoadEnvironmentDeferred() {
			if (this.EnvironmentEndpoint == null) {
				if (this.UnityEnvironment.IsEditor) {
					this.Logger.Info("Environment endpoint has not been set.");
				} else {
					this.Logger.Error("Environment endpoint has not been set.");
				}
				return Promise.Success;
			}

			if (this.Environment.Content == null) {
				if (this.UnityEnvironment.IsEditor) {
					this.Logger.Info("Content endpoint has not been set.");
				} else {
					this.Logger.Error("Content endpoint has not been set.");
				}
				return Promise.Success;
			}

			var downloadEnvironmentCapture = this.Profiler.Capture(ClientBootstrapper.EnvironmentDownloadProfileRegion);
			var environmentFilename = this.Options.BuildEnvironmentFilename;
			var environmentUrl = new Uri(this.EnvironmentEndpoint, environmentFilename);
			var webRequest = this.
				WebRequestFactory.
				Create(environmentUrl).
				WithCache(this.webCache);

			this.Logger.Info("Loading environment from: {0}", environmentUrl);
			return webRequest.
				GetResponseStreamDeferred().
				ThenResumeOn(this.UnityTaskScheduler).
				Then((Stream stream) => {
					downloadEnvironmentCapture.Dispose();
					this.ParseEnvironment(stream);
				}).
				Catch((Exception exc) => {
					downloadEnvironmentCapture.Dispose();
					throw new ClientBootstrapperException($"Failed to load environment from {environmentUrl}: {exc.Message}", exc);
				});
		}

		/// <summary>
		/// Stores the parsed environment and picks a device mapping. For a supported device,
		/// ResourceUri is built from the environment's content base, the version's ContentId and
		/// the device directory. With no mapping, or an unsupported one, ResourceUri is left as is,
		/// and post-processing falls back to the options value or ResourceFallbackUri.
		/// </summary>
		private void ParseEnvironment(Stream environmentStream) {
			using (this.Profiler.Capture(ClientBootstrapper.EnvironmentParseProfileRegion)) {
				Guard.Argument.IsNotNull(environmentStream, nameof(environmentStream));
				Guard.State.IsNotNull(this.Options.BuildEnvironmentFormat, "Build environment format was not specified in the clientbootstap options.");

				BuildEnvironment environment = null;
				try {
					environment = this.Options.BuildEnvironmentFormat.Read(null, environmentStream);
				} catch (Exception exc) {
					this.Logger.Error("Failed to load environment:\n\n{0}\n", exc);
					throw;
				}

				this.EnvironmentDetails = environment;
				if (this.EnvironmentEndpoint != null) {
					this.ActiveDevice = this.SelectBestDeviceMapping(this.EnvironmentDetails.DeviceMappings);
					if (this.ActiveDevice != null) {
						if (!this.ActiveDevice.IsSupported) {
							this.OnUnsupportedDeviceDetected(EventArgs.Empty);
							return;
						}

						var contentUri = new Uri(this.Environment.Content);
						this.ResourceUri = this.BuildResourceUri(this.ActiveDevice, contentUri, this.Version.ContentId);
					}
				}
			}
		}

		/// <summary>
		/// Pairs an open stream with its expected length (zero or less means unknown) and the
		/// format to parse it with. Cached files and downloads both pass through the same populate
		/// step.
		/// </summary>
		struct ResourceDatabaseStreamInfo {
			public int length;
			public Stream stream;
			public Turbine.IO.IObjectFormat<Turbine.Resources.IResourceDatabase> format;

			public ResourceDatabaseStreamInfo(Stream stream, int length, Turbine.IO.IObjectFormat<Turbine.Resources.IResourceDatabase> format) {
				this.stream = stream;
				this.length = length;
				this.format = format;
			}
		}

		/// <summary>
		/// The main and static databases load concurrently into the same editable database; this
		/// lock serializes their PopulateFromStream calls.
		/// </summary>
		private object resourceDatabaseLock = new object();
		/// <summary>
		/// A custom loader replaces the whole default path. Otherwise the main database is always
		/// loaded, and the static one only when a static URI and a filename exist. Both run in
		/// parallel, and any failure is wrapped in ClientBootstrapperException.
		/// </summary>
		public IPromise InitializeResourceDatabaseDeferred() {
			this.Logger.Trace("Initializing resource database.");

			var editableResourceDatabase = this.ResourceDatabase as IEditableResourceDatabase;
			Guard.State.IsNotNull(editableResourceDatabase, "Unable to use raw assets. The provided resource manager cannot be initialized because it is an immutable type.");

			if (this.ResourceDatabaseLoader != null) {
				this.Logger.Info("Using custom resource database loader: {0}", this.ResourceDatabaseLoader);
				return this.ResourceDatabaseLoader.LoadResourceDatabase(editableResourceDatabase);
			}

			var loadResouceDatabasePromises = new List<IPromise>();
			var loadResourceDatabasePromise = this.CreateLoadResourceDatabasePromise(editableResourceDatabase);
			loadResouceDatabasePromises.Add(loadResourceDatabasePromise);

			if (this.StaticResourceUri != null && !string.IsNullOrEmpty(this.Options.StaticResourceDatabaseFilename)) {
				var loadStaticResourceDatabasePromise = this.CreateLoadStaticResourceDatabasePromise(editableResourceDatabase);
				loadResouceDatabasePromises.Add(loadStaticResourceDatabasePromise);
			}

			return Deferred.WhenAll(loadResouceDatabasePromises).Catch(exc => {
				throw new ClientBootstrapperException("Error loading resource databases.", exc);
			});
		}

		/// <summary>
		/// Fetches the remote metadata and then checks the CreatedOn of the local resource path
		/// metadata. A local match skips loading here. Next it tries the cached metadata and
		/// database files, and downloads only if those do not match. Downloaded data is buffered,
		/// parsed under the lock and written back to the cache files. If loading fails after the
		/// cached copy was chosen, one fresh download is attempted.
		/// </summary>
		private IPromise CreateLoadResourceDatabasePromise(IEditableResourceDatabase editableResourceDatabase) {
			IDisposable downloadResourceDatabaseCapture;
			var resourceDatabaseMetadataUri = new Uri(this.ResourceUri, this.Options.ResourceDatabaseMetadataFilename);
			var resourceDatabaseUri = new Uri(this.ResourceUri, this.Options.RemoteResourceDatabaseFilename);
			var usedResourceDatabaseUri = "";

			// Cache files sit directly under PersistentDataPath with a Cached prefix; for example,
			// Resources.db is stored as CachedResources.db.
			var cachedResourceDatabasePath = PathUtils.Combine(this.UnityEnvironment.PersistentDataPath, $"Cached{this.Options.ResourceDatabaseFilename}");
			var cachedResourceDatabaseMetadataPath = PathUtils.Combine(this.UnityEnvironment.PersistentDataPath, $"Cached{this.Options.ResourceDatabaseMetadataFilename}");
			// Set when the cached file was chosen. It stops the populate step from rewriting the
			// cache and lets the error handler retry from the remote. It is cleared before that
			// retry, so the retry writes the cache.
			var wasCached = false;

			this.remoteResourceSet = null;

			// A factory rather than a promise, so the download starts only when needed and can be
			// started again for the retry. Each call opens a new connect capture.
			Func<IPromise<ResourceDatabaseStreamInfo>> downloadRemoteResourceDatabaseFactory = () => {
				downloadResourceDatabaseCapture = this.Profiler.Capture(ClientBootstrapper.ResourceDatabaseConnectProfileRegion);
				usedResourceDatabaseUri = resourceDatabaseUri.ToString();

				var contentLength = 0;

				return this.WebRequestFactory.
					Create(resourceDatabaseUri).
					GetResponseDeferred().
					ThenWaitFor(response => {
						// ContentLength is a long. The guard keeps the int cast lossless, and a
						// value of zero or less is later treated as an unknown length.
						Guard.State.IsTrue(response.ContentLength <= int.MaxValue, "Content length for resource database is too large.");

						contentLength = (int)response.ContentLength;
						return response.GetResponseStreamDeferred();
					}).
					Then(stream => {
						downloadResourceDatabaseCapture.Dispose();
						return new ResourceDatabaseStreamInfo(stream, contentLength, this.Options.RemoteResourceDatabaseFormat);
					}).
					Catch<ResourceDatabaseStreamInfo>(exc => {
						downloadResourceDatabaseCapture.Dispose();
						throw exc;
					});
			};

			Action<ResourceDatabaseStreamInfo> populateResourceDatabase = (ResourceDatabaseStreamInfo resourceDatabaseStreamInfo) => {

				using (var resourceDatabaseStream = resourceDatabaseStreamInfo.stream) {
					// The buffer is sized to the content length when known and otherwise gets a
					// fixed default capacity. Holding the whole database in memory lets the same
					// bytes be parsed and then written to the cache file.
					using (var resourceDatabaseMemoryStream = new MemoryStream((resourceDatabaseStreamInfo.length > 0) ? resourceDatabaseStreamInfo.length : 0x10400)) {
						using (this.Profiler.Capture(ClientBootstrapper.ResourceDatabaseBufferProfileRegion)) {
							resourceDatabaseStream.StreamTo(resourceDatabaseMemoryStream);
						}

						// StreamTo leaves the position at the end; rewinding lets the parser read
						// from the start.
						resourceDatabaseMemoryStream.Position = 0;
						using (this.Profiler.Capture(ClientBootstrapper.ResourceDatabaseLoadProfileRegion)) {
							lock (this.resourceDatabaseLock) {
								editableResourceDatabase.PopulateFromStream(resourceDatabaseMemoryStream, resourceDatabaseStreamInfo.format);
							}
						}

						// Only fresh downloads are cached. The database bytes are written before
						// the metadata, and remoteResourceSet is already set because this step
						// runs after the metadata fetch.
						if (!wasCached) {
							var updateCacheInfoProfileCapture = this.Profiler.Capture(ClientBootstrapper.ResourceDatabaseUpdateCacheInfoProfileRegion);
							try {
								this.Logger.Info("Caching remote resource database \"{0}\" created on \"{1}\" to \"{2}\".", resourceDatabaseUri.ToString(), this.remoteResourceSet.CreatedOn, cachedResourceDatabasePath);
								File.WriteAllBytes(cachedResourceDatabasePath, resourceDatabaseMemoryStream.ToArray());
								this.remoteResourceSet.Save(cachedResourceDatabaseMetadataPath, this.Options.ResourceDatabaseMetadataFormat);
							} finally {
								updateCacheInfoProfileCapture.Dispose();
							}
						}
					}
				}
			};

			this.Logger.Info("Loading resource database: {0}", resourceDatabaseUri);
			return this.
				WebRequestFactory.
				Create(resourceDatabaseMetadataUri).
				GetResponseStreamDeferred().
				ThenWaitFor((Stream remoteVersionStream) => {
					// A metadata failure is rethrown with remoteResourceSet still null, so the
					// retry handler below does not fire and the error propagates.
					try {
						this.remoteResourceSet = Turbine.Resources.ResourceDatabaseMetadata.FromStream(remoteVersionStream, this.Options.ResourceDatabaseMetadataFormat);
						this.Logger.Info("Remote resource database was created at \"{0}\".", remoteResourceSet.CreatedOn);
					} catch (Exception exc) {
						this.Logger.Error("Failed to load remote resource database metadata \"{0}\": {1}.", resourceDatabaseMetadataUri.ToString(), exc);
						throw;
					}

					return this.
						GetLocalResourceSetsMetadataDeferred().
						ThenWaitFor(localResourceSets => {
							IPromise<ResourceDatabaseStreamInfo> downloadRemoteResourceDatabasePromise = null;

							using (this.Profiler.Capture(ClientBootstrapper.ResourceDatabaseCheckLocalProfileRegion)) {
								// When any local resource path holds a database with the same
								// CreatedOn, nothing is loaded here. CreateLocalResourceProviders
								// later merges that local database's entries through
								// LoadLocalResourceEntries.
								if (localResourceSets.Where(lrs => this.remoteResourceSet.CreatedOn == lrs.CreatedOn).Any()) {
									this.Logger.Info("Remote resource database is available locally. Skipping download.");
									return Promise.Success;
								}

								// The cache is used only when both files exist and the cached
								// CreatedOn equals the remote one. Any error reading the cached
								// metadata is logged, and the code falls through to a download.
								if (File.Exists(cachedResourceDatabaseMetadataPath) && File.Exists(cachedResourceDatabasePath)) {
									Turbine.Resources.ResourceDatabaseMetadata cachedResourceSetMetadata = null;
									try {
										cachedResourceSetMetadata = Turbine.Resources.ResourceDatabaseMetadata.FromFile(cachedResourceDatabaseMetadataPath, this.Options.ResourceDatabaseMetadataFormat);
										if (this.remoteResourceSet.CreatedOn != cachedResourceSetMetadata.CreatedOn) {
											this.Logger.Info("Cached resource database created at \"{0}\" is different from the remote resource database created at \"{1}\". Remote resource database will be downloaded.", cachedResourceSetMetadata.CreatedOn, this.remoteResourceSet.CreatedOn);
										} else {
											this.Logger.Info("Cached resource database created at \"{0}\" is same as the remote resource database. Remote resource database will not be loaded.", cachedResourceSetMetadata.CreatedOn);

											usedResourceDatabaseUri = cachedResourceDatabasePath;
											var cachedResourceDatabaseFileInfo = new System.IO.FileInfo(cachedResourceDatabasePath);
											var cachedResourceDatabaseFileInfoLength = cachedResourceDatabaseFileInfo.Length;
											Guard.State.IsTrue(cachedResourceDatabaseFileInfoLength <= int.MaxValue, "Content length for resource database is too large.");

											// The cached file's format comes from the resolver
											// applied to its path, not from
											// RemoteResourceDatabaseFormat.
											var cachedResourceDatabaseFormat = this.Options.ResourceDatabaseFormatResolver(cachedResourceDatabasePath);
											// The opened file stream is disposed by the using
											// block in populateResourceDatabase.
											downloadRemoteResourceDatabasePromise = Promise<ResourceDatabaseStreamInfo>.FromValue(new ResourceDatabaseStreamInfo(cachedResourceDatabaseFileInfo.OpenRead(), (int)cachedResourceDatabaseFileInfoLength, cachedResourceDatabaseFormat));
											wasCached = true;
										}
									} catch (Exception exc) {
										this.Logger.Warn("Failed to load cached resource database metadata: {0}.", exc);
									}
								}
							}

							// Neither a local match nor a usable cache was found, so the database
							// is downloaded.
							if (downloadRemoteResourceDatabasePromise == null) {
								downloadRemoteResourceDatabasePromise = downloadRemoteResourceDatabaseFactory();
							}

							return downloadRemoteResourceDatabasePromise
								.Then(resourceDatabaseStream => {
									populateResourceDatabase(resourceDatabaseStream);
								});
						});
				}).
				CatchAndWaitFor(exc => {
					if (this.remoteResourceSet != null & wasCached) {
						wasCached = false;
						this.Logger.Error("Failed to load cached resource database. Forcing fetch from the remote location: {0}", exc);
						return downloadRemoteResourceDatabaseFactory().
							Then(remoteResourceDatabaseStream => {
								populateResourceDatabase(remoteResourceDatabaseStream);
							});
					}

					throw exc;
				});
		}

		/// <summary>
		/// Unlike the main database, this download goes through the bootstrap web cache and has no
		/// metadata or cached-file check. The content is buffered the same way and parsed under the
		/// shared lock with StaticResourceDatabaseFormat. The request is already in progress when
		/// the log line below is written.
		/// </summary>
		private IPromise CreateLoadStaticResourceDatabasePromise(IEditableResourceDatabase editableResourceDatabase) {
			var staticResourceDatabaseUri = new Uri(this.StaticResourceUri, this.Options.StaticResourceDatabaseFilename);
			var downloadStaticResourceDatabaseCapture = this.Profiler.Capture(ClientBootstrapper.StaticResourceDatabaseConnectProfileRegion);

			var contentLength = 0;
			var promise = this.
				WebRequestFactory.
				Create(staticResourceDatabaseUri).
				WithCache(this.webCache).
				GetResponseDeferred().
				ThenWaitFor(response => {
					Guard.State.IsTrue(response.ContentLength < int.MaxValue, "Static resource database is too large.");

					contentLength = (int)response.ContentLength;
					return response.GetResponseStreamDeferred();
				}).
				Then(stream => {
					downloadStaticResourceDatabaseCapture.Dispose();
					using (var resourceDatabaseMemoryStream = new MemoryStream((contentLength > 0) ? contentLength : 0x10400)) {
						using (this.Profiler.Capture(ClientBootstrapper.StaticResourceDatabaseBufferProfileRegion)) {
							stream.StreamTo(resourceDatabaseMemoryStream);
						}

						resourceDatabaseMemoryStream.Position = 0;
						using (this.Profiler.Capture(ClientBootstrapper.StaticResourceDatabaseLoadProfileRegion)) {
							lock (this.resourceDatabaseLock) {
								editableResourceDatabase.PopulateFromStream(resourceDatabaseMemoryStream, this.Options.StaticResourceDatabaseFormat);
							}
						}
					}
				}).
				Catch(exc => {
					downloadStaticResourceDatabaseCapture.Dispose();
					this.Logger.Error("Failed to load static resource database: {0}\n\n{1}", staticResourceDatabaseUri, exc);
					throw exc;
				});

			this.Logger.Info("Loading static resource database: {0}", staticResourceDatabaseUri);
			return promise;
		}

		/// <summary>
		/// Reads the metadata file in each resource path through the web request factory, after
		/// GetLocalFileUri turns the path into a URI. A path that fails yields null and is filtered
		/// out, so one bad path does not fail the lookup. Null ResourcePaths give an empty list.
		/// </summary>
		private IPromise<IList<Turbine.Resources.ResourceDatabaseMetadata>> GetLocalResourceSetsMetadataDeferred() {
			if (this.Options.ResourcePaths == null) {
				return Promise<IList<Turbine.Resources.ResourceDatabaseMetadata>>.
					FromValue(ListUtils<Turbine.Resources.ResourceDatabaseMetadata>.Empty);
			}

			return this.Options.ResourcePaths.
				Select(resourcePath => new {
					resourcePath = resourcePath,
					resourceDatabaseMetadataPath = Path.Combine(resourcePath, this.Options.ResourceDatabaseMetadataFilename)
				}).
				Select(d => new {
					d = d,
					resourceDatabaseMetadataUri = this.GetLocalFileUri(d.resourceDatabaseMetadataPath)
				}).
				Select(d => this.WebRequestFactory.
					Create(d.resourceDatabaseMetadataUri).
					GetResponseStreamDeferred().
					Then(stream => Turbine.Resources.ResourceDatabaseMetadata.FromStream(stream, this.Options.ResourceDatabaseMetadataFormat)).
					Catch((Exception exc) => {
						this.Logger.Warn("Failed to read local resource database meatadata for \"{0}\": {1}", d.d.resourcePath, exc.Message);
						return null;
					})
				).
				Deferred().
				WhenAll().
				Then<IList<Turbine.Resources.ResourceDatabaseMetadata>, IList<Turbine.Resources.ResourceDatabaseMetadata>>(metadatas =>
					metadatas.
					Where(v => v != null).
					ToList()
				);
		}

		/// <summary>
		/// Callback for CreateLocalResourceProviders: merges each accepted local database's entries
		/// into the shared editable database.
		/// </summary>
		private void LoadLocalResourceEntries(IResourceDatabase localResourceDatabase) {
			var editableResourceDatabase = this.ResourceDatabase as IEditableResourceDatabase;
			Guard.State.IsNotNull(editableResourceDatabase, "Unable to use raw assets. The provided resource manager cannot be initialized because it is an immutable type.");
			editableResourceDatabase.AddEntries(localResourceDatabase);
		}

		/// <summary>
		/// Matches .jar, .apk or .zip only when followed by the end or a slash, so it matches whole
		/// archive segments but not a name such as .zipper.
		/// </summary>
		private static readonly Regex archivePathsRegex = new Regex(@"\.(jar|apk|zip)(?=$|/)");
		private string GetLocalFileUri(string path) {
			var uri = ClientBootstrapper.archivePathsRegex.Replace(path, ".$1!")
				.Replace('\\', '/');

			if (path.Length != uri.Length) {
				var slashIfNecessary = (uri.StartsWith("/") ? "" : "/");
				uri = $"jar:file://{slashIfNecessary}{uri}";
			}

			if (!uri.StartsWith("jar:")) {
				var slashIfNecessary = (uri.StartsWith("/") ? "" : "/");
				uri = $"file://{slashIfNecessary}{uri}";
			}

			return uri;
		}

		/// <summary>
		/// For each path, applies the same archive rewriting, reads the metadata, and skips the
		/// path when the local CreatedOn differs from the remote one. Otherwise it loads the
		/// database, roots a jar or physical provider at the path, filters it to that database's
		/// entries and passes the database to the callback. A path that fails yields null and is
		/// dropped.
		/// </summary>
		private IPromise<IEnumerable<IResourceProvider>> CreateLocalResourceProviders(
			IEnumerable<string> resourcePaths,
			string resourceDatabaseName,
			string resourceDatabaseMetadataFilename,
			Turbine.IO.IObjectFormat<Turbine.Resources.IResourceDatabase> resourceDatabaseFormat,
			Action<IResourceDatabase> localResourceDatabase
		) {
			var initializeResourceProviderCapture = this.Profiler.Capture(ClientBootstrapper.InitializeLocalResourceProviderProfileRegion);
			if (resourcePaths == null) {
				initializeResourceProviderCapture.Dispose();
				return Promise<IEnumerable<IResourceProvider>>.
					FromValue(Enumerable.Empty<IResourceProvider>());
			}

			var resourceProviderPromises = new List<IPromise<IResourceProvider>>();
			foreach (var resourcePath in resourcePaths) {
				var absoluteResourcePath = ClientBootstrapper.archivePathsRegex
					.Replace(resourcePath, ".$1!")
					.Replace('\\', '/');

				if (resourcePath.Length != absoluteResourcePath.Length) {
					var slashIfNecessary = (absoluteResourcePath.StartsWith("/") ? "" : "/");
					absoluteResourcePath = $"jar:file://{slashIfNecessary}{absoluteResourcePath}";
				}

				// The trailing slash makes the providers and later joins treat the path as a
				// directory.
				if (!absoluteResourcePath.EndsWith("/")) {
					absoluteResourcePath = $"{absoluteResourcePath}/";
				}

				var resourceDatabasePath = $"{absoluteResourcePath}/{resourceDatabaseName}";
				if (!absoluteResourcePath.StartsWith("jar:")) {
					var slashIfNecessary = (resourceDatabasePath.StartsWith("/") ? "" : "/");
					resourceDatabasePath = $"file://{slashIfNecessary}{resourceDatabasePath}";
				}

				var resourceDatabaseMetadataPath = string.Format("{0}/{1}", absoluteResourcePath, resourceDatabaseMetadataFilename);
				if (!absoluteResourcePath.StartsWith("jar:")) {
					var slashIfNecessary = (resourceDatabaseMetadataPath.StartsWith("/") ? "" : "/");
					resourceDatabaseMetadataPath = $"file://{slashIfNecessary}{resourceDatabaseMetadataPath}";
				}

				var resourceProviderPromise = WebRequestFactory.
					Create(resourceDatabaseMetadataPath).
					GetResponseStreamDeferred().
					ThenWaitFor((Stream localMetadataStream) => {
						Turbine.Resources.ResourceDatabaseMetadata localResourceSetMetadata = null;

						try {
							localResourceSetMetadata = Turbine.Resources.ResourceDatabaseMetadata.FromStream(localMetadataStream, this.Options.ResourceDatabaseMetadataFormat);
							this.Logger.Info("Local resource database in \"{0}\" was created at \"{1}\".", resourcePath, localResourceSetMetadata.CreatedOn);
						} catch (Exception exc) {
							this.Logger.Warn("Failed to read local resource database metadata in \"{0}\": {1}.", resourcePath, exc);
						}

						// A path is skipped only when both metadatas are known and their CreatedOn
						// values differ. If the local metadata could not be read, or no remote
						// metadata exists, the database is still loaded.
						if (localResourceSetMetadata != null
							&& this.remoteResourceSet != null
							&& localResourceSetMetadata.CreatedOn != this.remoteResourceSet.CreatedOn) {
							this.Logger.Info("Local resource database in \"{0}\" created at \"{1}\" is superseded by remote resource database created at \"{2}\". Skipping load.", resourcePath, localResourceSetMetadata.CreatedOn, this.remoteResourceSet.CreatedOn);
							return Promise<IResourceProvider>.FromValue(null);
						}

						return WebRequestFactory.
							Create(resourceDatabasePath).
							GetResponseStreamDeferred().
							Then((Stream stream) => {
								IResourceDatabase resourceDatabase;
								using (var memoryStream = new MemoryStream()) {
									stream.StreamTo(memoryStream);
									memoryStream.Position = 0;

									resourceDatabase = resourceDatabaseFormat.FromStream(memoryStream);
								}

								IResourceProvider baseResourceProvider = null;
								if (absoluteResourcePath.StartsWith("jar:")) {
									baseResourceProvider = new JarResourceProvider(absoluteResourcePath, ClientBootstrapperResourcePathFormatter.Default);
								} else {
									baseResourceProvider = new PhysicalResourceProvider(absoluteResourcePath, ClientBootstrapperResourcePathFormatter.Default);
								}

								// Restricts the provider to resources whose runtime metadata type
								// and id have an entry in this local database.
								IResourceProvider filteredResourceProvider = new FilteredResourceProvider(baseResourceProvider, resourceMetadata => resourceDatabase.GetEntry(resourceMetadata.GetType(), resourceMetadata.ResourceId) != null);
								localResourceDatabase?.Invoke(resourceDatabase);
								this.Logger.Info("Using local resource path: {0}", resourcePath);
								return filteredResourceProvider;
							});
					}).
					Catch((Exception exc) => {
						this.Logger.Warn("Local resource database could not be loaded from: {0}\n\n{1}", resourceDatabasePath, exc);
						return null;
					});

				resourceProviderPromises.Add(resourceProviderPromise);
			}

			// Paths that were skipped or failed leave null results, which are removed here; the
			// capture is released either way.
			return resourceProviderPromises.
				Deferred().
				WhenAll().
				Then(rps => rps.Where(rp => rp != null)).
				Always((rps, exc) => {
					initializeResourceProviderCapture.Dispose();
				});
		}

		/// <summary>
		/// Builds the final provider order: local providers first (resource paths, then static
		/// paths), then the remote ones. The remote ones are added directly or behind a caching
		/// provider. Within the remote group, the static web provider comes before the main one and
		/// passes only static database entries.
		/// </summary>
		private IPromise InitializeResourceProviderDeferred() {
			var initializeResourceProviderCapture = this.Profiler.Capture(ClientBootstrapper.InitializeResourceProviderProfileRegion);

			var resourceProviderList = new ResourceProviderList();
			return Deferred.
				StartWaitFor(() => {
					var resourceProvidersDeferred = new[] {
						this.CreateLocalResourceProviders(this.Options.ResourcePaths, this.Options.RemoteResourceDatabaseFilename, this.Options.ResourceDatabaseMetadataFilename, this.Options.RemoteResourceDatabaseFormat, this.LoadLocalResourceEntries),
						this.CreateLocalResourceProviders(this.Options.StaticResourcePaths, this.Options.StaticResourceDatabaseFilename, null, this.Options.StaticResourceDatabaseFormat, this.LoadLocalResourceEntries),
					}.Deferred();

					return resourceProvidersDeferred.
						WhenAll().
						Then(resourceProviders => {
							return resourceProviders.SelectMany(rp => rp);
						});
				}).
				ThenResumeOn(this.UnityTaskScheduler).
				Then(localResourceProviders => {
					using (this.Profiler.Capture(ClientBootstrapper.InitializeCompositeResourceProviderProfileRegion)) {
						resourceProviderList.AddRange(localResourceProviders);
						var tempDirectory = Path.Combine(this.UnityEnvironment.PersistentDataPath, this.Options.TempDirectory);

						var remoteResourceProviders = new ResourceProviderList();

						if (this.StaticResourceUri != null) {
							IResourceProvider staticResourceProvider = new Turbine.Resources.ResourceProviders.Web.WebResourceProvider(
								this.StaticResourceUri,
								this.WebRequestFactory,
								ClientBootstrapperResourcePathFormatter.Default,
								tempDirectory,
								Turbine.Resources.ResourceProviders.Web.WebResourceProvider.DefaultDownloadBufferSize,
								this.LogManager);

							staticResourceProvider = new FilteredResourceProvider(
								staticResourceProvider,
								resourceMetadata => resourceMetadata.GetType() == typeof(Turbine.StaticResources.StaticResourceDatabaseEntry));

							remoteResourceProviders.Add(staticResourceProvider);
						}

						var remoteResourceProvider = new Turbine.Resources.ResourceProviders.Web.WebResourceProvider(
							this.ResourceUri,
							this.WebRequestFactory,
							ClientBootstrapperResourcePathFormatter.Default,
							tempDirectory,
							Turbine.Resources.ResourceProviders.Web.WebResourceProvider.DefaultDownloadBufferSize,
							this.LogManager);

						remoteResourceProviders.Add(remoteResourceProvider);

						// With no cache directory, the remote providers are added as they are.
						// Otherwise they are wrapped in a caching provider over that directory
						// with CacheOperation.Move, which is cleaned before use.
						if (string.IsNullOrEmpty(this.Options.CacheDirectory)) {
							resourceProviderList.AddRange(remoteResourceProviders);
						} else {
							var cacheDirectory = PathUtils.Combine(this.UnityEnvironment.PersistentDataPath, this.Options.CacheDirectory);
							this.Logger.Info("Caching resources in {0}", cacheDirectory);

							var cachingResourceProvider = new Turbine.Resources.ResourceProviders.Caching.CachingResourceProvider(
								cacheDirectory,
								Turbine.Resources.ResourceProviders.Caching.CacheOperation.Move,
								ClientBootstrapperCachedResourcePathFormatter.Default,
								remoteResourceProviders,
								this.LogManager);

							// A cached resource is kept only if the resource database has an entry
							// with the same id and an equal version. A missing match, or a failed
							// lookup, removes it; for example, a cached v3 is removed when the
							// database lists v4. This runs after the databases are loaded, so it
							// checks against the current entries.
							cachingResourceProvider.Clean(new Turbine.Resources.ResourceProviders.Caching.CacheCleanupOptions {
								ShouldRemoveResource = (resource) => {
									try {
										foreach (var resourceDbEntry in this.ResourceDatabase.GetEntries(resource.ResourceId)) {
											if (resourceDbEntry.Version == resource.Version) {
												return false;
											}
										}
									} catch (Exception exc) {
										this.Logger.Error("Failed to fetch resource information for {0}: {1}", resource, exc);
									}

									return true;
								}
							});

							resourceProviderList.Add(cachingResourceProvider);
						}

						// A single provider is installed directly instead of in a list. For
						// example, with no local paths, no static URI and a cache directory, the
						// caching provider alone becomes the target.
						this.ManagedResourceProvider.Target = (resourceProviderList.Count == 1) ? resourceProviderList[0] : resourceProviderList;
					}
				}).
				Always(exc => {
					initializeResourceProviderCapture.Dispose();
				});
		}

		/// <summary>
		/// Maps the runtime platform to a mapping platform name. On iOS the product is the Unity
		/// iOS device generation, read by reflection. All other platforms use the product Default,
		/// and platforms not listed keep the initial iOS name. A mapping that supports the exact
		/// product is preferred; otherwise one that supports Default is used. When several mappings
		/// match, SingleOrDefault throws, the error is logged, and that pass yields null.
		/// </summary>
		private Device SelectBestDeviceMapping(IList<BuildEnvironmentDeviceMapping> mappings) {
			var platform = "iOS";
			var product = "Default";

			var runtimePlatform = this.UnityEnvironment.Platform;
			switch (runtimePlatform) {
				case RuntimePlatform.Android:
					platform = "Android";
					break;
				case RuntimePlatform.IPhonePlayer:
					platform = "iOS";
					var deviceType = typeof(MonoBehaviour).Assembly.GetTypes().Where(type => type.FullName.Equals("UnityEngine.iOS.Device")).First();
					var generation = deviceType.GetProperty("generation", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
					product = generation.GetValue(null, new object[] { }).ToString();
					break;
				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.WindowsEditor:
					platform = "Windows";
					break;
				case RuntimePlatform.PS3:
				case RuntimePlatform.XBOX360:
					break;
			}

			Device device = null;

			try {
				// Platform names are compared ordinally ignoring case, and device names with the
				// current culture ignoring case.
				device = mappings.
					Where(mapping => string.Equals(mapping.Platform, platform, StringComparison.OrdinalIgnoreCase) && mapping.SupportedDevices.Contains(product, StringComparer.CurrentCultureIgnoreCase)).
					Select(mapping => new Device(product, mapping.Platform, mapping.Directory, true)).
					SingleOrDefault();
			} catch (Exception exc) {
				Logger.Error("Failed to find device mapping for platform \"{0}\", product \"{1}\": {2}", platform, product, exc);
			}

			if (device != null) {
				return device;
			}

			try {
				// The Device created by this fallback pass still records the detected product, not
				// Default.
				device = mappings.
					Where(mapping => string.Equals(mapping.Platform, platform, StringComparison.OrdinalIgnoreCase) && mapping.SupportedDevices.Contains("Default", StringComparer.CurrentCultureIgnoreCase)).
					Select(mapping => new Device(product, mapping.Platform, mapping.Directory, true)).
					SingleOrDefault();
			} catch (Exception exc) {
				Logger.Error("Failed to find default device mapping for platform \"{0}\": {1}", platform, exc);
			}

			if (device == null) {
				this.Logger.Warn("Could not find device mapping for: platform {0}, product {1}", platform, product);
			}

			return device;
		}

		/// <summary>
		/// Uses ContentId, or the environment Directory when ContentId is null, then joins the
		/// device location with one slash between and a trailing slash. ContentId build42 with
		/// location android gives build42/android/, which resolved against .../content/ gives
		/// .../content/build42/android/. An empty, non-null ContentId takes the device-only branch
		/// and does not fall back to Directory.
		/// </summary>
		private Uri BuildResourceUri(Device device, Uri baseAssetBundlePrefix, string assetContentId) {
			var concatenatedDirs = "";
			var environmentDirectory = assetContentId ?? this.EnvironmentDetails.Directory;

			if (string.IsNullOrEmpty(environmentDirectory)) {
				concatenatedDirs = string.Format("{0}{1}", device.Location, device.Location.EndsWith("/") ? "" : "/");
			} else {
				concatenatedDirs = string.Format("{0}{1}{2}{3}", environmentDirectory, (environmentDirectory.EndsWith("/") || device.Location.StartsWith("/")) ? "" : "/", device.Location, device.Location.EndsWith("/") ? "" : "/");
			}

			return new Uri(baseAssetBundlePrefix, concatenatedDirs);
		}
	}
}
