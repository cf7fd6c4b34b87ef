/*
 * Keeps region providers keyed by data ID and notifies listeners when an ID is added for the first
 * time. AddMapRegionProviderCollection registers the collection as a dependency-injection
 * singleton, so consumers resolved from that container share one instance.
 */
using GameShared;
using GameShared.MapGeneration;
using System;
using System.Collections.Generic;
using Turbine;
using Turbine.DependencyInjection;
using Turbine.Threading;

namespace ToolsShared.MapGeneration
{
    public class MapRegionProviderCollection
    {
        /// <summary>
        /// Replacing the provider of an existing ID stores the new one without notifying listeners.
        /// Listeners run synchronously after the provider is stored, so they can fetch it with
        /// TryGetValue.
        /// </summary>
        public void SetRegionProvider(DataID id, IMapRegionProvider provider)
        {
            bool isNew = false;
            if (!regionProviders.ContainsKey(id))
                isNew = true;

            regionProviders[id] = provider;

            if (isNew)
            {
                OnRegionProviderAdded(id);
            }

        }

        public bool TryGetValue(DataID id, out IMapRegionProvider provider)
        {
            return regionProviders.TryGetValue(id, out provider);
        }

        public IEnumerable<DataID> GetAllProviderIDs()
        {
            return regionProviders.Keys;
        }

        /// <summary>
        /// Removing the delegate before adding it keeps it registered at most once through this
        /// method, so registering the same handler twice does not make it fire twice.
        /// </summary>
        public void RegisterRegionProviderAddedListener(Action<DataID> action)
        {
            regionProviderAdded -= action;
            regionProviderAdded += action;
        }

        public void UnregisterRegionProviderAddedListener(Action<DataID> action)
        {
            regionProviderAdded -= action;
        }

        private Action<DataID> regionProviderAdded;
        /// <summary>
        /// The delegate is null when no listeners are registered.
        /// </summary>
        private void OnRegionProviderAdded(DataID id)
        {
            if (regionProviderAdded != null)
            {
                regionProviderAdded(id);
            }
        }

        private Dictionary<DataID, IMapRegionProvider> regionProviders = new Dictionary<DataID, IMapRegionProvider>();
    }


    public static class MapRegionProviderCollectionExtensions
    {
        public static IServiceCollection AddMapRegionProviderCollection(this IServiceCollection serviceCollection)
        {
            Guard.Argument.IsNotNull(serviceCollection, nameof(serviceCollection));
            serviceCollection.AddSingleton<MapRegionProviderCollection>();

            return serviceCollection;
        }

    }
}
