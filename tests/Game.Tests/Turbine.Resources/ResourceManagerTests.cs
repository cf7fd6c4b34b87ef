/*
 * Runs the resource manager and the residency manager end to end against real providers. Each test
 * puts the content where one provider looks for it: a temp folder, a zip saved as an apk, a
 * loopback HTTP server, or a list of providers. It then makes one database entry resident and
 * checks the path the residency manager reported. MakeResident builds a fresh database and
 * ResourceManager on every call and waits for the request, so the tests only inspect the finished
 * promise, the recorded paths and IsResident. The asset bundle test instead holds one bundle's
 * unload open so that two unload requests overlap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Ionic.Zip;
using Game.Tests.GameClient;
using Turbine.Assets;
using Turbine.Net;
using Turbine.Resources;
using Turbine.Resources.ResourcePathFormatters;
using Turbine.Resources.ResourceProviders.Caching;
using Turbine.Resources.ResourceProviders.Jar;
using Turbine.Resources.ResourceProviders.Physical;
using Turbine.Resources.ResourceProviders.Web;
using Turbine.StaticResources;
using Turbine.Threading.Deferrable;
using UnityEngine;
using Xunit;

namespace Game.Tests.Turbine.Resources
{
    /// <summary>
    /// Turbine.Resources: the resource manager and the residency manager making a resource of the
    /// database resident through each provider the bootstrapper builds (loose files, a jar/apk, the web).
    /// </summary>
    public class ResourceManagerTests : IDisposable
    {
        /// <summary>
        /// The tests only compare these bytes and never parse them; their length is also the size
        /// every entry declares.
        /// </summary>
        private static readonly byte[] Content = Encoding.UTF8.GetBytes("{\"units\":[1,2,3]}");
        /// <summary>
        /// A GUID-named folder per test instance keeps tests from seeing each other's files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "resources-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// With resource id "units.json" and the trailing 7, the tests expect
        /// FileVersionResourcePathFormatter to resolve this entry to a file named "units.json.7".
        /// </summary>
        private readonly StaticResourceDatabaseEntry entry = new StaticResourceDatabaseEntry("units.json", "5A1C", "Data/units.json", Content.Length, 7);

        public ResourceManagerTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // Recursive, so the downloads, cache and empty subfolders that tests create are
            // removed along with it.
            Directory.Delete(folder, true);
        }

        private static void Await(IPromiseBase promise)
        {
            // SpinUntil gives up after 20 seconds. Only completion is checked, so a failed promise
            // passes here and each caller asserts success or failure itself.
            Assert.True(SpinWait.SpinUntil(() => promise.IsCompleted, TimeSpan.FromSeconds(20)), "The promise did not complete in time.");
        }

        /// <summary>
        /// Makes the entry resident through the residency manager and returns the resident path it reported.
        /// </summary>
        private IPromise MakeResident(IResourceProvider provider, IDictionary<ResourceId, string> residentPaths, out ResourceManager resourceManager)
        {
            var database = new ResourceDatabase();
            database.AddEntry(entry);
            resourceManager = new ResourceManager(database, provider);

            using (var residencyManager = new ResourceResidencyManager(new ResourceResidencyManagerOptions(), resourceManager))
            {
                var request = new MakeResourcesResidentRequest
                {
                    ResourceMetadatas = new List<IResourceMetadata> { entry },
                    ItemCompleted = (metadata, index, path, token) =>
                    {
                        // The callback may run off the test thread, so writes are locked. The
                        // stored path is exactly what the provider resolved, and each test
                        // compares against it.
                        lock (residentPaths) residentPaths[metadata.ResourceId] = path;
                        // Returning an already succeeded promise lets the item count as complete
                        // at once.
                        return Promise.Success;
                    }
                };

                var promise = residencyManager.MakeResourcesResidentDeferred(request);
                // Waiting inside the using block keeps the residency manager alive until the
                // request finishes, since leaving the block disposes it.
                Await(promise);
                return promise;
            }
        }

        [Fact]
        public void AFileOnDiskIsResidentWhereItLies()
        {
            // The file is named as the formatter resolves the entry, so the physical provider
            // finds it directly in folder.
            var file = Path.Combine(folder, "units.json.7");
            File.WriteAllBytes(file, Content);
            var paths = new Dictionary<ResourceId, string>();

            var promise = MakeResident(new PhysicalResourceProvider(folder, FileVersionResourcePathFormatter.Default), paths, out var resourceManager);

            Assert.True(promise.IsSucceeded, promise.Exception?.ToString());
            // A loose file is not copied: the reported path is the file itself, and the manager
            // afterwards treats the resource as resident.
            Assert.Equal(file, paths["units.json"]);
            Assert.True(resourceManager.IsResident((ResourceId)"units.json"));
        }

        [Fact]
        public void AnEntryOfAJarIsResidentAsAJarPath()
        {
            var archive = Path.Combine(folder, "game.apk");
            using (var zip = new ZipFile())
            {
                // The entry is stored under assets/ so it sits below the jar root built next.
                zip.AddEntry("assets/units.json.7", Content);
                zip.Save(archive);
            }
            // The jar: form names the archive and, after "!", a folder inside it; the provider
            // resolves entry names relative to this root.
            var root = $"jar:{archive}!/assets/";
            var paths = new Dictionary<ResourceId, string>();

            var promise = MakeResident(new JarResourceProvider(root, FileVersionResourcePathFormatter.Default), paths, out var resourceManager);

            Assert.True(promise.IsSucceeded, promise.Exception?.ToString());
            // The path stays a jar URL into the archive rather than an extracted file: the root
            // ending in "game.apk!/assets/" plus "units.json.7".
            Assert.Equal(root + "units.json.7", paths["units.json"]);
            Assert.True(resourceManager.IsResident((ResourceId)"units.json"));
        }

        [Fact]
        public void AResourceOnTheWebIsDownloadedIntoTheLocalFolder()
        {
            using (var server = new LoopbackHttpServer())
            {
                // The provider's base is BaseUri plus "static/", so the formatted name is
                // requested as /static/units.json.7.
                server.Files["/static/units.json.7"] = Content;
                var local = Path.Combine(folder, "downloads");
                var provider = new WebResourceProvider(new Uri(server.BaseUri, "static/"), new WebRequestFactory(), FileVersionResourcePathFormatter.Default, local);
                var paths = new Dictionary<ResourceId, string>();

                var promise = MakeResident(provider, paths, out var resourceManager);

                Assert.True(promise.IsSucceeded, promise.Exception?.ToString());
                // The download lands in local under the same formatted name, and its bytes must
                // equal Content.
                Assert.Equal(Path.Combine(local, "units.json.7"), paths["units.json"]);
                Assert.Equal(Content, File.ReadAllBytes(paths["units.json"]));
                // Unlike the loose-file and jar cases, the resource manager does not report a
                // downloaded resource as resident.
                Assert.False(resourceManager.IsResident((ResourceId)"units.json"));
            }
        }

        [Fact]
        public void AResourceTheCachedProviderLacks_ComesFromTheNextProvider()
        {
            var file = Path.Combine(folder, "units.json.7");
            File.WriteAllBytes(file, Content);
            // The caching provider's inner provider looks in this empty folder, so it cannot
            // supply the entry.
            var empty = Path.Combine(folder, "empty");
            Directory.CreateDirectory(empty);
            // The list tries the caching provider first and only then the plain provider over
            // folder.
            var providers = new ResourceProviderList
            {
                new CachingResourceProvider(Path.Combine(folder, "cache"), new PhysicalResourceProvider(empty, FileVersionResourcePathFormatter.Default)),
                new PhysicalResourceProvider(folder, FileVersionResourcePathFormatter.Default),
            };
            var paths = new Dictionary<ResourceId, string>();

            var promise = MakeResident(providers, paths, out _);

            Assert.True(promise.IsSucceeded, promise.Exception?.ToString());
            // The path is the original file, not one under the cache folder, so the second
            // provider supplied it.
            Assert.Equal(file, paths["units.json"]);
        }

        /// <summary>Loads a bundle from its resident file; holds the unload of "first" until released.</summary>
        private class HoldingAssetBundleLoader : IAssetBundleLoader, IAssetBundleUnloader
        {
            /// <summary>
            /// This stays pending until the test calls Succeed, keeping "first" mid-unload for as
            /// long as the test needs.
            /// </summary>
            public readonly Deferred HeldUnload = new Deferred();
            /// <summary>
            /// Set on whatever thread the manager unloads from and polled by the test thread, hence
            /// volatile.
            /// </summary>
            public volatile bool UnloadHeld;

            /// <summary>
            /// Loads the bundle straight from its resident path and wraps it in a succeeded
            /// promise.
            /// </summary>
            public IPromise<AssetBundle> LoadAssetBundleDeferred(IAssetBundleMetadata metadata, string path) => Promise.FromValue(AssetBundle.LoadFromFile(path));

            public void UnloadAssetBundle(IAssetBundleMetadata metadata, AssetBundle assetBundle, bool disposeAll) { }

            public IPromise UnloadAssetBundleDeferred(IAssetBundleMetadata metadata, AssetBundle assetBundle, bool disposeAll)
            {
                // Every bundle other than "first" unloads at once.
                if (metadata.ResourceId != (ResourceId)"first") return Promise.Success;
                UnloadHeld = true;
                return HeldUnload.Promise;
            }
        }

        [Fact]
        public void AnUnloadReachingABundleAnOverlappingUnloadRemoved_StillSucceeds()
        {
            var database = new ResourceDatabase();
            foreach (var name in new[] { "first", "second" })
            {
                // Files "first.7" and "second.7" match the version 7 that each entry is given.
                File.WriteAllBytes(Path.Combine(folder, name + ".7"), Content);
                database.AddEntry(new AssetBundleResourceDatabaseEntry(name, 7, name, null, 0, Content.Length, null, new List<ResourceId>(), new List<ResourceId>()));
            }
            var resourceManager = new ResourceManager(database, new PhysicalResourceProvider(folder, FileVersionResourcePathFormatter.Default));
            var bundles = new HoldingAssetBundleLoader();

            using (var residencyManager = new ResourceResidencyManager(new ResourceResidencyManagerOptions(), resourceManager))
            using (var manager = new AssetBundleManager(new AssetBundleManagerOptions(), database, resourceManager, residencyManager, new NoFrameUnityTaskScheduler(), bundles, bundles))
            {
                var load = manager.LoadAssetBundlesDeferred(new ResourceId[] { "first", "second" });
                Await(load);
                Assert.True(load.IsSucceeded, load.Exception?.ToString());

                // While "first" is being unloaded, another request unloads "second".
                var unloadBoth = manager.UnloadAssetBundlesDeferred(new ResourceId[] { "first", "second" });
                // Waits until the manager has started unloading "first" and is blocked on the held
                // promise.
                Assert.True(SpinWait.SpinUntil(() => bundles.UnloadHeld, TimeSpan.FromSeconds(20)));
                // This separate request removes "second" while unloadBoth, still waiting on
                // "first", has not reached it yet.
                Await(manager.UnloadAssetBundlesDeferred(new ResourceId[] { "second" }));
                // Releasing "first" lets unloadBoth move on to "second", which is already gone; it
                // must still succeed and leave nothing loaded.
                bundles.HeldUnload.Succeed();
                Await(unloadBoth);

                Assert.True(unloadBoth.IsSucceeded, unloadBoth.Exception?.ToString());
                Assert.Empty(manager.LoadedAssetBundles);
            }
        }

        [Fact]
        public void AResourceNoProviderHasFailsTheRequest()
        {
            var paths = new Dictionary<ResourceId, string>();

            // No file was written, so the only provider finds nothing.
            var promise = MakeResident(new PhysicalResourceProvider(folder, FileVersionResourcePathFormatter.Default), paths, out _);

            Assert.True(promise.IsFailed);
            // The failure is a ResourceException whose text names the missing resource.
            // ItemCompleted never ran, so no path was recorded.
            var exception = Assert.IsType<ResourceException>(promise.Exception);
            Assert.Contains("units.json", exception.ToString());
            Assert.Empty(paths);
        }
    }
}
