/*
 * Drives the client bootstrapper end to end against a loopback server, pumping Unity's player loop
 * by hand. Each test instance gets its own temporary data folder and server. The constructor
 * writes the bootstrap configuration into StreamingAssets and publishes the buildmap, environment,
 * asset database with its metadata, and static database. Each test builds a bootstrapper
 * configured as the game does it, starts it, and runs frames until its promise completes. It then
 * checks the resolved URIs and loaded entries, or, with files removed or damaged, the failure
 * reported. Dispose restores the default player options and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Turbine;
using Turbine.Assets;
using Turbine.Client;
using Turbine.Client.Json;
using Turbine.Client.Xml;
using Turbine.DependencyInjection;
using Turbine.Net;
using Turbine.Resources;
using Turbine.Resources.Json;
using Turbine.Resources.Xml;
using Turbine.StaticResources;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Turbine.Unity;
using UnityEngine;
using Xunit;

namespace Game.Tests.Turbine.Resources
{
    /// <summary>
    /// Turbine.Client: the client bootstrapper as the game wires it. It reads its configuration from
    /// StreamingAssets, then fetches the buildmap, the environment and both resource databases from the
    /// bootstrap server named there (a listener on 127.0.0.1 that the test starts).
    /// </summary>
    [Collection("Unity player")]
    public class ClientBootstrapperTests : IDisposable
    {
        /// <summary>
        /// A fresh folder for each test instance, so tests never read one another's configuration
        /// or cached files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "bootstrap-" + Guid.NewGuid().ToString("N"));
        private readonly LoopbackHttpServer server = new LoopbackHttpServer();

        public ClientBootstrapperTests()
        {
            var streamingAssets = Path.Combine(folder, "StreamingAssets");
            Directory.CreateDirectory(streamingAssets);
            // Unity's paths must point at the temporary folder before any bootstrapper reads
            // StreamingAssets or writes persistent data.
            UnityPlayerLoop.Configure(new UnityPlayerOptions
            {
                DataPath = folder,
                StreamingAssetsPath = streamingAssets,
                PersistentDataPath = Path.Combine(folder, "persistent"),
            });

            // The bootstrapper reads this file to find its BootstrapUrl under "boot/" and its
            // version, 1.2.3. The empty default environment name leaves the choice to the
            // buildmap.
            File.WriteAllText(Path.Combine(streamingAssets, "ClientBootstrapperConfiguration.xml"),
                $"<ClientBootstrapperOptions UseBootstrapUrl=\"true\" BootstrapUrl=\"{server.BaseUri}boot/\" Version=\"1.2.3\" DefaultEnvironmentName=\"\" />");

            // The version pattern "1.2.*" matches 1.2.3 and maps it to the environment "local".
            // That environment points content, envconfig and static data at the /content/, /env/
            // and /static/ paths served below.
            var buildMap = "{ \"versions\": [ { \"id\": \"1.2.*\", \"environment\": \"local\" } ], " +
                $"\"environments\": [ {{ \"id\": \"local\", \"content\": \"{server.BaseUri}content/\", \"envconfig\": \"{server.BaseUri}env/\", " +
                $"\"staticData\": \"{server.BaseUri}static/\", \"properties\": {{ \"UseCache\": \"true\" }} }} ] }}";
            server.Files["/boot/buildmap.json"] = Encoding.UTF8.GetBytes(buildMap);
            // The "v1" directory and the iOS mapping for "Default" devices yield the content path
            // content/v1/ios/, which the first test asserts.
            server.Files["/env/environment.json"] = Encoding.UTF8.GetBytes(
                "{ \"directory\": \"v1\", \"deviceMappings\": [ { \"platform\": \"iOS\", \"directory\": \"ios\", \"devices\": [ \"Default\" ] } ] }");

            var assets = new ResourceDatabase();
            // One asset bundle entry, later looked up by the name "ui-common".
            assets.AddEntry(new AssetBundleResourceDatabaseEntry("ui-common", 4, "Assets/Bundles/ui-common", "0AF1", 1u, 2048, null, new List<ResourceId>(), new List<ResourceId>()));
            // The "-v2" filename matches the version 2 asset database that ConfigureLikeTheGame
            // selects.
            server.Files["/content/v1/ios/AssetBundles-v2.dat"] = Write(assets, AssetBinaryFormats.ResourceDatabase);
            server.Files["/content/v1/ios/AssetBundles.dat.metadata.json"] = Encoding.UTF8.GetBytes("{ \"createdOn\": \"2024-05-06T07:08:09\" }");

            var staticData = new StaticResourceDatabase();
            staticData.AddEntry(new StaticResourceDatabaseEntry("units.json", "5A1C", "Data/units.json", 10, 3));
            // A group that lists units.json, checked through its Files after loading.
            staticData.AddEntry(new StaticResourceDatabaseGroupEntry("GameTables", null, new[] { "units.json" }));
            server.Files["/static/StaticData-v2.dat"] = Write(staticData, StaticResourceBinaryFormats.ResourceDatabase);
        }

        public void Dispose()
        {
            server.Dispose();
            // Resets the player options so later tests in the "Unity player" collection do not
            // point at the deleted folder.
            UnityPlayerLoop.Configure(new UnityPlayerOptions());
            // A failure to delete the folder is ignored so it cannot fail the test.
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// Serializes a database in memory with the given binary format, producing the bytes the
        /// server hands out.
        /// </summary>
        private static byte[] Write(IResourceDatabase database, global::Turbine.IO.IObjectFormat<IResourceDatabase> format)
        {
            using (var stream = new MemoryStream())
            {
                database.ToStream(stream, format);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The settings RoninGame.ConfigureClientBootstrapper gives (formats chosen by file extension,
        /// version 2 databases), less the Android expansion files.
        /// </summary>
        private static void ConfigureLikeTheGame(ClientBootstrapperOptions options)
        {
            // Both databases use version 2 formats and filenames, which is why the server holds
            // AssetBundles-v2.dat and StaticData-v2.dat.
            options.RemoteResourceDatabaseFormat = AssetBinaryFormats.ResourceDatabaseVersions[2];
            options.RemoteResourceDatabaseFilename = AssetBinaryFormats.GetDatabaseFilenameWithVersion(options.RemoteResourceDatabaseFilename, 2);
            options.ResourceDatabaseFormatResolver = AssetBinaryFormats.DetectDatabaseFormat;
            options.StaticResourceDatabaseFormat = StaticResourceBinaryFormats.ResourceDatabaseVersions[2];
            options.StaticResourceDatabaseFilename = StaticResourceBinaryFormats.GetFilenameWithVersion(options.StaticResourceDatabaseFilename, 2);
            // The format is chosen by file extension, and the comparison with ".xml" is
            // case-sensitive. The buildmap here is JSON.
            options.BuildMapFormat = Path.GetExtension(options.BuildMapFilename).Equals(".xml") ? ClientXmlFormats.BuildMap : ClientJsonFormats.BuildMap;
            options.BuildEnvironmentFormat = Path.GetExtension(options.BuildEnvironmentFilename).Equals(".xml") ? ClientXmlFormats.Environment : ClientJsonFormats.Environment;
            options.ResourceDatabaseMetadataFormat = Path.GetExtension(options.ResourceDatabaseMetadataFilename).Equals(".xml") ? ResourceXmlFormats.ResourceDatabaseMetadata : ResourceJsonFormats.ResourceDatabaseMetadata;
        }

        private static ClientBootstrapper CreateBootstrapper()
        {
            var services = new BasicServiceCollection();
            services.AddResourceDatabase();
            services.AddClientBootstrapperOptionsXmlFormat();
            services.AddClientBootstrapper(ConfigureLikeTheGame);
            // A real web request factory, task scheduler and Unity environment, so requests go to
            // the loopback server and continuations run on the pumped player loop.
            services.AddSingleton<IWebRequestFactory>(new WebRequestFactory());
            services.AddSingleton<IUnityTaskScheduler>(new UnityTaskScheduler());
            services.AddSingleton<IUnityEnvironment>(new UnityEnvironment());
            return new BasicServiceProvider(services).GetRequiredService<ClientBootstrapper>();
        }

        /// <summary>
        /// Work scheduled on the player loop only advances when RunFrame is called. This loop runs
        /// a frame about every 5 ms, for up to 30 seconds.
        /// </summary>
        private static void RunUntilCompleted(IPromise promise)
        {
            var clock = Stopwatch.StartNew();
            while (!promise.IsCompleted && clock.Elapsed < TimeSpan.FromSeconds(30))
            {
                UnityPlayerLoop.RunFrame();
                Thread.Sleep(5);
            }
            // On a timeout the test fails here instead of asserting on an unfinished promise.
            Assert.True(promise.IsCompleted, "The bootstrapper did not finish in time.");
        }

        [Fact]
        public void TheBootstrapperConfiguresTheEnvironmentAndLoadsBothDatabases()
        {
            var bootstrapper = CreateBootstrapper();
            EnvironmentConfiguredEventArgs configured = null;
            bootstrapper.EnvironmentConfigured += (sender, args) => configured = args;

            var promise = bootstrapper.InitializeDeferred();
            RunUntilCompleted(promise);

            Assert.True(promise.IsSucceeded, promise.Exception?.ToString());
            Assert.Equal(new Uri(server.BaseUri, "boot/"), bootstrapper.Options.BootstrapUrl);
            Assert.NotNull(configured);
            Assert.True(configured.IsVersionEnabled);
            Assert.Equal("local", configured.Environment.Id);
            Assert.Equal("1.2.*", bootstrapper.Version.Id);
            // The content URL from the buildmap, combined with the environment's "v1" directory
            // and the "ios" device directory.
            Assert.Equal(new Uri(server.BaseUri, "content/v1/ios/"), bootstrapper.ResourceUri);
            Assert.Equal(new Uri(server.BaseUri, "static/"), bootstrapper.StaticResourceUri);

            Assert.True(bootstrapper.IsInitialized);
            // Entries from both the asset and static databases are looked up through the single
            // ResourceDatabase.
            Assert.NotNull(bootstrapper.ResourceDatabase.GetEntry<AssetBundleResourceDatabaseEntry>("ui-common"));
            Assert.Equal("5A1C", bootstrapper.ResourceDatabase.GetEntry<StaticResourceDatabaseEntry>("units.json").Sha1);
            Assert.Equal(new[] { "units.json" }, bootstrapper.ResourceDatabase.GetEntry<StaticResourceDatabaseGroupEntry>("GameTables").Files);
            Assert.NotNull(bootstrapper.ResourceProvider);
        }

        [Fact]
        public void AMissingBuildmapOrADamagedDatabaseFailsTheStart()
        {
            // The buildmap bytes are kept so the second half of the test can put them back.
            server.Files.TryRemove("/boot/buildmap.json", out var buildMap);
            var bootstrapper = CreateBootstrapper();
            InitializationErrorEventArgs error = null;
            bootstrapper.InitializationError += (sender, args) => error = args;

            var promise = bootstrapper.InitializeDeferred();
            RunUntilCompleted(promise);

            Assert.True(promise.IsFailed);
            Assert.IsType<ClientBootstrapperException>(promise.Exception);
            Assert.Contains("Failed to load buildmap", error.Error);

            // With the buildmap restored and the asset database replaced by bytes that do not
            // parse, the start gets past the buildmap and fails on the databases instead. A new
            // bootstrapper is used for this second start.
            server.Files["/boot/buildmap.json"] = buildMap;
            server.Files["/content/v1/ios/AssetBundles-v2.dat"] = Encoding.ASCII.GetBytes("not a database");

            promise = CreateBootstrapper().InitializeDeferred();
            RunUntilCompleted(promise);

            Assert.True(promise.IsFailed);
            var exception = Assert.IsType<ClientBootstrapperException>(promise.Exception);
            // The database failure has its own message, which is distinct from the buildmap
            // failure checked above.
            Assert.Equal("Error loading resource databases.", exception.Message);
        }
    }
}
