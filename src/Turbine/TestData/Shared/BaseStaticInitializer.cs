/*
 * Base Unity behaviour that builds the service container, resolves the core services and starts
 * the client bootstrapper. Start runs in a fixed order: it initializes MonoBehaviourHost, calls
 * ConfigureServices, then adds editor or release logging, then builds the provider and publishes
 * it through Turbine.ServiceProvider.Locator. It then caches the resolved services in protected
 * properties and subscribes to the bootstrapper's events before calling InitializeDeferred.
 * Subclasses change behaviour through the virtual Configure methods and event handlers.
 * ConfigureClientBootstapper fixes both resource database formats at version 2, places the cache
 * and temp folders under persistentDataPath, and chooses formats from file extensions. OnDestroy
 * shuts down the host started in Start.
 */
using System;
using Turbine.Net;
using Turbine.Client;
using Turbine.DependencyInjection;
using Turbine.Game;
using Turbine.Json;
using Turbine.Logging;
using Turbine.IO;
using Turbine.IO.Compression;
using Turbine.Logging.Unity;
using Turbine.Resources;
using Turbine.Resources.Json;
using Turbine.Resources.Xml;
using Turbine.StaticResources;
using Turbine.Unity;
using Turbine.Unity.Styling;
using Turbine.Xml;
using UnityEngine;
using System.IO;
using Turbine.Logging.NLog;
using Turbine.Client.Json;
using Turbine.Client.Xml;
using Turbine.Threading.Tasks;
using Turbine.Assets;
using ILogger = Turbine.Logging.ILogger;

namespace Turbine.TestData.Shared
{
    public class BaseStaticInitializer : MonoBehaviour   {
        /// <summary>
        /// A static logger so logging works before Start. Start then replaces it with a logger for
        /// the concrete subclass type.
        /// </summary>
        protected ILogger Logger = LogManager.GetLogger<BaseStaticInitializer>();
        /// <summary>
        /// Each setter is private and only Start assigns these, so they stay null until Start has
        /// run.
        /// </summary>
        protected IServiceProvider ServiceProvider { get; private set; }
        protected IResourceDatabase ResourceDatabase { get; private set; }
        protected IResourceManager ResourceManager { get; private set; }
        protected IAssetBundleManager AssetBundleManager { get; private set; }
        protected ClientBootstrapper ClientBootstrapper { get; private set; }
        protected IUnityTaskScheduler UnityTaskScheduler { get; private set; }
        protected IWebRequestFactory WebRequestFactory { get; private set; }

        void Awake()
        {
        }

        /// <summary>
        /// Subclasses that override this must call base, or no container is built and none of the
        /// properties are set.
        /// </summary>
        public virtual void Start()
        {
            MonoBehaviourHost.Initialize();

            // Configure services.
            var serviceCollection = new BasicServiceCollection();

            // Shared registrations go in first, so the editor or release logging is added on top
            // of them.
            ConfigureServices(serviceCollection);
            if (Application.isEditor)
                ConfigureEditorServices(serviceCollection);
            else ConfigureReleaseServices(serviceCollection);

            this.ServiceProvider = new BasicServiceProvider(serviceCollection);
            // The lambda reads the property on every call, so it returns whatever provider is
            // stored at that moment.
            Turbine.ServiceProvider.Locator = () => this.ServiceProvider;

            // Set the debugging context.
            this.Logger = this.ServiceProvider.GetRequiredService<ILogManager>().GetLogger(this.GetType());
            // Each service is resolved once here and cached for subclasses, such as
            // TestLoadingStaticData, to use.
            this.ResourceDatabase = this.ServiceProvider.GetRequiredService<IResourceDatabase>();
            this.ResourceManager = this.ServiceProvider.GetRequiredService<IResourceManager>();
            this.AssetBundleManager = this.ServiceProvider.GetRequiredService<IAssetBundleManager>();
            this.ClientBootstrapper = this.ServiceProvider.GetRequiredService<ClientBootstrapper>();
            this.UnityTaskScheduler = this.ServiceProvider.GetRequiredService<IUnityTaskScheduler>();
            this.WebRequestFactory = this.ServiceProvider.GetRequiredService<IWebRequestFactory>();

            // All three handlers are attached before InitializeDeferred is called, so any events
            // raised while it runs reach them.
            this.ClientBootstrapper.EnvironmentConfigured += OnEnvironmentConfigured;
            this.ClientBootstrapper.EnvironmentInitialized += OnEnvironmentInitialized;
            this.ClientBootstrapper.Initialized += OnInitialized;
            this.ClientBootstrapper.InitializeDeferred();
        }

        void OnDestroy()
        {
            // Pairs with MonoBehaviourHost.Initialize at the start of Start.
            MonoBehaviourHost.Shutdown();
        }

        /// <summary>
        /// Registers the scheduler, the web request factory, the resource database and manager, the
        /// binary and XML formats, the bootstrapper, the loaders, the asset bundle manager and the
        /// residency manager. Subclasses extend this list by overriding and calling base.
        /// </summary>
        protected virtual void ConfigureServices(IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<IUnityEnvironment, UnityEnvironment>();
            
            // Setup UnityTaskScheduler
            serviceCollection.AddUnityTaskScheduler();

            ConfigureWebRequestFactory(serviceCollection);

            serviceCollection.AddResourceDatabase();

            // The options callback receives the provider, so the bootstrapper is resolved when the
            // resource manager is configured, not when it is registered. The manager then uses the
            // bootstrapper's ResourceProvider.
            serviceCollection.AddResourceManager((sp, options) =>
            {
                var clientBootstrapper = sp.GetRequiredService<ClientBootstrapper>();
                options.ResourceProvider = clientBootstrapper.ResourceProvider;
            });
            
            serviceCollection.AddAssetResourceDatabaseBinaryFormat();

            serviceCollection.AddBuildMapXmlFormat();

            // Setup Build Environment.
            serviceCollection.AddBuildEnvironmentXmlFormat();

            // Setup Client Bootstrapper Options.
            serviceCollection.AddClientBootstrapperOptionsXmlFormat();

            // Setup Client Bootstrapper.
            serviceCollection.AddClientBootstrapper(ConfigureClientBootstapper);
            serviceCollection.AddAssetBundleLoader();
            serviceCollection.AddAssetLoader();

            serviceCollection.AddAssetBundleManager();
            // The empty callback leaves every residency manager option at its default.
            serviceCollection.AddResourceResidencyManager(options => { });
        }

        /// <summary>
        /// Virtual, so subclasses can register the web request factory differently without
        /// re-implementing the rest of ConfigureServices.
        /// </summary>
        protected virtual void ConfigureWebRequestFactory(IServiceCollection serviceCollection)
        {
            serviceCollection.AddWebRequestFactory(options =>
            {
                // NOTE: Forcing Response Stream Buffering as autoredirecting web requests are having issues.
                options.BufferResponseStreams = true;
                options.ResponseStreamBufferSize = 4096;
                // Adds a JarWebRequestFactory handler with caching enabled after the default
                // handlers.
                options.WebRequestHandlers.Add(new JarWebRequestFactory(
                    new JarWebRequestFactoryOptions() { UseCache = true }
                ));
            });
        }
        
        protected virtual void ConfigureEditorServices(IServiceCollection serviceCollection)
        {
            // Runs the "Editor" configure-service methods before adding the editor log manager.
            serviceCollection.RunConfigureServiceMethods("Editor");
            serviceCollection.AddEditorLogManager();
        }

        /// <summary>
        /// Like its counterpart elsewhere, this reads NLog.xml through Jar.Open and registers NLog
        /// with its contents. It logs the whole exception rather than only its message.
        /// </summary>
        protected virtual void ConfigureReleaseServices(IServiceCollection serviceCollection)
        {
            try
            {
                var configFilename = Path.Combine(Application.streamingAssetsPath, "NLog.xml");
                var configInitialized = false;
                using (var configStream = Jar.Open(configFilename))
                using (var configReader = new StreamReader(configStream))
                {
                    var configData = configReader.ReadToEnd();
                    Debug.Log(string.Format("Initializing NLog from {0}:\n\n{1}\n\n", configFilename, configData));
                    serviceCollection.AddNLog().WithXmlConfiguration(configFilename, configData);
                    configInitialized = true;
                }

                // The flag is set whenever the using block completes, so this returns on every run
                // that did not throw.
                if (configInitialized)
                {
                    Debug.Log(string.Format("NLog configuration: {0}", global::NLog.LogManager.Configuration));
                    return;
                }
            }
            catch (Exception exc)
            {
                Debug.Log(string.Format("Error initializing NLog: {0}", exc));
            }
            
            // Reached only after an exception. It logs NLog's current configuration, then
            // registers the Unity log manager instead.
            Debug.Log(string.Format("NLog configuration: {0}", global::NLog.LogManager.Configuration));
            serviceCollection.AddUnityLogManager();
        }

        /// <summary>
        /// Both resource databases are pinned to format version 2. Each filename is rewritten from
        /// its existing option value to include that version.
        /// </summary>
        protected virtual void ConfigureClientBootstapper(ClientBootstrapperOptions options)
        {
            // Make sure we're using the right format version....for now.
            var resourceDatabaseFormatVersion = 2;
            // Picks the format stored under key 2 in ResourceDatabaseVersions. The filename on the
            // next line is built from the same version.
            options.RemoteResourceDatabaseFormat = AssetBinaryFormats.ResourceDatabaseVersions[resourceDatabaseFormatVersion];
            options.RemoteResourceDatabaseFilename = AssetBinaryFormats.GetDatabaseFilenameWithVersion(options.RemoteResourceDatabaseFilename, resourceDatabaseFormatVersion);

            // Autodetect the resource database format from either Json or Xml
            options.ResourceDatabaseFormatResolver = AssetBinaryFormats.DetectDatabaseFormat;

            // Same version handling as above, using the static resource formats.
            var staticResourceDatabaseFormatVersion = 2;
            options.StaticResourceDatabaseFormat = StaticResourceBinaryFormats.ResourceDatabaseVersions[staticResourceDatabaseFormatVersion];
            options.StaticResourceDatabaseFilename = StaticResourceBinaryFormats.GetFilenameWithVersion(options.StaticResourceDatabaseFilename, staticResourceDatabaseFormatVersion);

            // Setup application's version to be automatically fetched from server.
            options.Version = "demo";

            // For example, the cache goes to "<persistentDataPath>/Assets" and temporary files go
            // to "<persistentDataPath>/Temp".
            var persistentDataPath = Application.persistentDataPath;
            options.CacheDirectory = Path.Combine(persistentDataPath, "Assets");
            options.TempDirectory = Path.Combine(persistentDataPath, "Temp");

            // Auto-Detect the file format of the build map.
            var buildMapExt = Path.GetExtension(options.BuildMapFilename);
            // Path.GetExtension keeps the leading dot, and Equals compares case-sensitively. So
            // "map.xml" selects the XML format, while "map.XML" or any other extension leaves the
            // format null.
            options.BuildMapFormat = buildMapExt.Equals(".xml") ? ClientXmlFormats.BuildMap
                : buildMapExt.Equals(".json") ? ClientJsonFormats.BuildMap
                : null;

            // Auto-Detect the file format of the build environment.
            var buildEnvExt = Path.GetExtension(options.BuildEnvironmentFilename);
            // Same extension check as the build map, choosing between the environment formats.
            options.BuildEnvironmentFormat = buildEnvExt.Equals(".xml") ? ClientXmlFormats.Environment
                : buildEnvExt.Equals(".json") ? ClientJsonFormats.Environment
                : null;

            // Auto-Detect the file format of the resource manifest.
            var resourceManifestExt = Path.GetExtension(options.ResourceDatabaseMetadataFilename);
            // Same extension check again, for the resource database metadata file.
            options.ResourceDatabaseMetadataFormat = resourceManifestExt.Equals(".xml") ? ResourceXmlFormats.ResourceDatabaseMetadata
                : resourceManifestExt.Equals(".json") ? ResourceJsonFormats.ResourceDatabaseMetadata
                : null;
        }

        /// <summary>
        /// Logs the version flags and quits when the version is disabled. Unity ignores
        /// Application.Quit in the editor, so the editor keeps running after the warning.
        /// </summary>
        protected virtual void OnEnvironmentConfigured(object sender, EnvironmentConfiguredEventArgs e)
        {
            Logger.Info("Application Flags: {0}", e.VersionFlags);

            if (!e.IsVersionEnabled)
            {
                Logger.Warn("The application version is currently disabled and will now exit.");
                Application.Quit();
            }
        }

        protected virtual void OnEnvironmentInitialized(object sender, EnvironmentInitializedEventArgs e)
        {
            // Overwrites StaticDataVersion on the event arguments with a fixed value.
            e.StaticDataVersion = "0_default";
        }

        protected virtual void OnInitialized(object sender, EventArgs args)
        {
            // Detaches itself, so this handler runs at most once per subscription made in Start.
            // Overrides should call base, as TestLoadingStaticData does.
            this.ClientBootstrapper.Initialized -= OnInitialized;
        }
    }

}
