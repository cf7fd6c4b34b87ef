/*
 * Registry that maps DataIDs to post-process value modifiers, filled at construction. It holds
 * three fixed density modifiers, one distance-from-epicenter modifier per epicenter subset ID, and
 * one allowed-areas modifier per map region provider. A listener keeps adding region providers
 * that appear later, and Dispose removes that listener.
 */
namespace ToolsShared.MapGeneration
{
    using System;
    using System.Collections.Generic;
    using GameShared;

    public class PostProcessModifiersService : IDisposable
    {
        private Dictionary<DataID, IPostProcessValueModifier> modifiers;

        public PostProcessModifiersService()
        {
            InitModifiers();
        }

        public bool TryGetModifier(DataID modifierID, out IPostProcessValueModifier modifier)
        {
            return modifiers.TryGetValue(modifierID, out modifier);
        }

        private void InitModifiers()
        {
            modifiers = new Dictionary<DataID, IPostProcessValueModifier>();
            AddDensityModifiers();
            AddLevelModifiers();
            AddDistanceFromEpicenterModifiers();
            RegisterForRegionProviders();
        }

        private void AddDensityModifiers()
        {
            Add("TerrainDensity", new TerrainDensityPostprocModifier());
            
            Add("NotOnPOIs", new NotOnPOIsPostprocModifier());
            Add("NotOnLedges", new NotOnLedgesPostprocModifier());
        }

        private void AddLevelModifiers()
        {

        }

        private void AddDistanceFromEpicenterModifiers()
        {
            var epicenterSubsets = StaticDataProvider.Get<EpicenterSubsetTable>();
            foreach (var id in epicenterSubsets.GetIDs())
            {
                Add(id.Name, new DistanceFromEpicenterValueModifier(id));
            }
        }

        private void Add(string name, IPostProcessValueModifier modifier)
        {
            // Names go through DataID.GetOrCreate. Dictionary.Add throws ArgumentException if two
            // sources register the same name, e.g. a region provider named like an epicenter
            // subset.
            modifiers.Add(DataID.GetOrCreate(name), modifier);
        }

        private void RegisterForRegionProviders()
        {
            // A MapRegionProviderCollection must be registered in the current service provider
            // when this service is built.
            var regionProvider = Turbine.ServiceProviderExtensions.GetRequiredService<MapRegionProviderCollection>(Turbine.ServiceProvider.Current);
            // The listener is registered before the existing IDs are replayed, so providers added
            // later are covered as well.
            regionProvider.RegisterRegionProviderAddedListener(OnRegionProviderAdded);
            foreach (var id in regionProvider.GetAllProviderIDs())
            {
                OnRegionProviderAdded(id);
            }
        }

        private void OnRegionProviderAdded(DataID id)
        {
            Add(id.Name, new AllowedAreasValueModifier(id.Name));
        }

        public void Dispose()
        {
            // GetService is used here, so disposal still finishes when the collection is no longer
            // registered.
            var regionProvider = Turbine.ServiceProviderExtensions.GetService<MapRegionProviderCollection>(Turbine.ServiceProvider.Current);
            if (regionProvider != null)
            {
                regionProvider.UnregisterRegionProviderAddedListener(OnRegionProviderAdded);
            }
        }
    }
}
