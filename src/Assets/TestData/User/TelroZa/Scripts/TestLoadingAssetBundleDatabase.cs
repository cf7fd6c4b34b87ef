using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Turbine;
using Turbine.Assets;
using Turbine.Diagnostics;
using Turbine.DependencyInjection;
using Turbine.IO;
using Turbine.IO.Compression;
using Turbine.Json;
using Turbine.Logging;
using Turbine.Logging.NLog;
using Turbine.Logging.Unity;
using Turbine.Net;
using Turbine.Resources;
using Turbine.Resources.Xml;
using Turbine.StaticResources;
using Turbine.Threading.Tasks;
using Turbine.Unity;
using Turbine.Xml;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using Turbine.Threading.Deferrable;

namespace Assets.TestData.User.TelroZa.Scripts
{
    public class TestLoadingAssetBundleDatabase : MonoBehaviour
    {
        /// <summary>
        /// Gives Logger a usable value before Start replaces it with the logger from the service
        /// provider.
        /// </summary>
        private ILogger logger = LogManager.GetLogger<TestJarWebRequestPerformance>();
        private ILogger Logger
        {
            get { return this.logger; }
            set { this.logger = value; }
        }

        private IWebRequestFactory WebRequestFactory { get; set; }
        private IProfiler Profiler { get; set; }
        private ITaskScheduler UnityTaskScheduler { get; set; }

        void Start()
        {
            // The callback picks editor or release logging first, then adds the task scheduler and
            // the web request factory.
            IServiceProvider serviceProvider = ServiceProvider.Build(
                serviceCollection =>
                {
                    if (Application.isEditor)
                        ConfigureEditorServices(serviceCollection);
                    else ConfigureReleaseServices(serviceCollection);

                    serviceCollection.AddUnityTaskScheduler();

                    // Responses are buffered in 4096-byte chunks, and a JarWebRequestFactory
                    // handler with caching is added to the factory's handlers.
                    serviceCollection.AddWebRequestFactory(options =>
                    {
                        options.BufferResponseStreams = true;
                        options.ResponseStreamBufferSize = 4096;
                        options.WebRequestHandlers.Add(new JarWebRequestFactory(
                            new JarWebRequestFactoryOptions() { UseCache = true }
                        ));
                    });
                }
            );

            // Any code that resolves services through ServiceProvider.Locator now gets this same
            // provider.
            ServiceProvider.Locator = () => serviceProvider;

            // Set the debugging context.
            this.Logger = serviceProvider.GetRequiredService<ILogManager>().GetLogger<TestJarWebRequestPerformance>();
            // The profiler is optional and falls back to a new PerformanceProfiler. The other
            // three services are fetched with GetRequiredService.
            this.Profiler = serviceProvider.GetService<IProfiler>() ?? new PerformanceProfiler();
            this.UnityTaskScheduler = serviceProvider.GetRequiredService<IUnityTaskScheduler>();
            this.WebRequestFactory = serviceProvider.GetRequiredService<IWebRequestFactory>();

            // Get URL.
            var StreamingAssetUrl = Application.streamingAssetsPath;

            var resourceDatabaseFilename = "AssetBundles.dat";
                
            // Turns an archive segment such as ".apk/" into ".apk!/" so the path names an entry
            // inside the package, and normalises backslashes to forward slashes.
            var containerUrl = archivePathsRegex.Replace(StreamingAssetUrl, ".$1!/").Replace('\\', '/');
            if(StreamingAssetUrl.Length != containerUrl.Length)
            {
                var slash = containerUrl.StartsWith("/")
                    ? string.Empty
                    : "/";

                containerUrl = string.Format("jar:file://{0}{1}", slash, containerUrl);
            }
            

            if(!containerUrl.EndsWith("/"))
                containerUrl += "/";

            var resourceDatabasePath = string.Format("{0}/{1}", containerUrl, resourceDatabaseFilename);
            if(!containerUrl.StartsWith("jar:"))
            {
                var slash = resourceDatabasePath.StartsWith("/")
                    ? string.Empty
                    : "/";

                resourceDatabasePath = string.Format("file://{0}{1}", slash, resourceDatabasePath);
            }

            // Disposed in the first Then, so this region covers everything from sending the
            // request until the response stream arrives.
            IDisposable downloadResourceDatabaseCapture = this.Profiler.Capture(ProfileRegionId.Create<TestLoadingAssetBundleDatabase>("Download"));

            this.WebRequestFactory.Create(resourceDatabasePath)
                .GetResponseStreamDeferred()
                .Then(stream =>
                {
                    downloadResourceDatabaseCapture.Dispose();

                    for(int i = 0 ; i < 10000 ; ++i)
                    {
                        // Consume more memory to induce a GC collect.
                        var dummy = new AssetInfoResourceDatabaseEntry();
                        var dummy2 = new AssetBundleResourceDatabaseEntry();
                    }

                    // The collection runs before both of the captures below, so its cost does not
                    // appear in the LoadIntoMemory or Load timings.
                    GC.Collect();

                    // Copying the whole response into memory first keeps network reading out of
                    // the "Load" region, which then times parsing alone.
                    using (var memoryStream = new MemoryStream())
                    {
                        using(this.Profiler.Capture(ProfileRegionId.Create<TestLoadingAssetBundleDatabase>("LoadIntoMemory")))
                        {
                        stream.StreamTo(memoryStream);
                    }
                        // Writing leaves the position at the end of the stream. Without this
                        // rewind, FromStream would start reading at the end.
                        memoryStream.Position = 0;

                        using (this.Profiler.Capture(ProfileRegionId.Create<TestLoadingAssetBundleDatabase>("Load")))
                        {
                            var resourceDatabase = ResourceDatabase.FromStream(memoryStream, AssetBinaryFormats.ResourceDatabase);
                        }
                    }
                })
                .Then(UnityTaskScheduler, () => 
                {
                    // Passing UnityTaskScheduler runs this step on that scheduler.
                    this.Logger.Info("Loaded resource database from: {0}", resourceDatabasePath);
                })
                .Catch(exc =>
                {
                    // Logs the path that failed, then rethrows so the promise chain still sees the
                    // error.
                    this.Logger.Error("Failed to load resource database: {0}", resourceDatabasePath);
                    throw exc;
                });
        }

        protected void ConfigureEditorServices(IServiceCollection services)
        {
            // Setup an Editor Log Manager.
            services.AddEditorLogManager();
        }

        /// <summary>
        /// Reads NLog.xml from streaming assets through Jar.Open, logs its contents and registers
        /// NLog with it. Any exception is logged by its message only, and setup then falls back to
        /// the Unity log manager.
        /// </summary>
        protected void ConfigureReleaseServices(IServiceCollection services)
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
                    services.AddNLog().WithXmlConfiguration(configFilename, configData);
                    
                    configInitialized = true;
                }

                // The flag is set whenever the using block finishes, so this returns on every run
                // that did not throw.
                if (configInitialized)
                {
                    Debug.Log(string.Format("NLog configuration: {0}", global::NLog.LogManager.Configuration.ToString()));
                    return;
                }
            }
            catch(Exception exc)
            {
                Debug.Log(string.Format("Error initializing NLog: {0}", exc.Message));
            }

            Debug.Log(string.Format("NLog configuration: {0}", global::NLog.LogManager.Configuration));
            services.AddUnityLogManager();
        }

        /// <summary>
        /// Matches ".jar", ".apk" or ".zip" followed by "/" or the end of the string. The match is
        /// case-sensitive.
        /// </summary>
        static readonly Regex archivePathsRegex = new Regex(@"\.(jar|apk|zip)(?:$|/)");
    }
}
