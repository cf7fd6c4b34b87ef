/*
 * Test initializer built on BaseStaticInitializer. It adds the data-ID service and
 * GameStaticDataProvider to the shared registrations. Once the bootstrapper raises Initialized, it
 * publishes the provider through GameStaticDataProvider.Locator and calls
 * LoadAllStaticDataDeferred. After that finishes, it fetches every static data group listed in the
 * resource database through Deferred.Parallel and logs when the work starts and ends.
 */
using System;
using System.Linq;
using GameShared;
using GameShared.StaticData;
using Newtonsoft.Json;
using Turbine;
using Turbine.Client;
using Turbine.Client.Json;
using Turbine.DependencyInjection;
using Turbine.Json;
using Turbine.Logging;
using Turbine.IO;
using Turbine.Reflection;
using Turbine.Resources;
using Turbine.StaticResources;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Turbine.TestData.Shared;
using Turbine.WebUtils;
using UnityEngine;
using Turbine.Net;

namespace Assets.TestData.User.TelroZa.Scripts
{
    public class TestLoadingStaticData : BaseStaticInitializer
    {
        private System.Random random = new System.Random();

        protected override void ConfigureServices(IServiceCollection serviceCollection)
        {
            // Base registrations come first, so the container has its core services before the two
            // below are added.
            base.ConfigureServices(serviceCollection);
            
            serviceCollection.AddDataIDService();
            serviceCollection.AddStaticDataProvider<GameStaticDataProvider>();
        }

        protected override void OnInitialized(object sender, EventArgs args)
        {
            base.OnInitialized(sender, args);
            Logger.Info("Initialized.");

            var gameStaticDataProvider = ServiceProvider.GetService<GameStaticDataProvider>();
            // The locator lambda captures this resolved instance, so every lookup returns the same
            // provider.
            GameStaticDataProvider.Locator = () => gameStaticDataProvider;

            StaticDataLoader.LoadAllStaticDataDeferred(false)
            .Then(
                OnStaticDataLoaded
            );

        }

        private void OnStaticDataLoaded()
        {
            var resourceDatabase = ServiceProvider.GetRequiredService<IResourceDatabase>();
            var staticDataGroupEntries = resourceDatabase.GetEntries<StaticResourceDatabaseGroupEntry>();

            Logger.Info("Starting load of all static data.");

            // Each group is wrapped in a factory rather than a started promise, so
            // Deferred.Parallel controls when each one begins. The value 3 is passed alongside
            // them.
            Deferred.Parallel(staticDataGroupEntries.Select(e =>
            {
                return new Func<IPromise>(() =>
                {
                    // Logs the managed thread ID, right-aligned to three characters, to show which
                    // thread handled each group.
                    Logger.Info("[{0,3}] Loading: {1}", System.Threading.Thread.CurrentThread.ManagedThreadId, e.GroupType);
                    // Random.Next(200) returns 0 to 199, so each group waits a random delay of
                    // under 200 ms.
                    System.Threading.Thread.Sleep(random.Next(200));
                    
                    var group = StaticDataProvider.Get(e.GroupType);

                    return Promise.Success;
                });
            }), 3).Then(() =>
            {
                Logger.Info("All static data loaded.");
            });
        }
    }
}
