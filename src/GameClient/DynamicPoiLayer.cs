/*
 * Serves the persistent point-of-interest layer and keeps the instance IDs of its loaded objects
 * in line with the shared map search cache. A query first loads the base layer's data for the
 * area. Only when the area touches the combat map's area of interest does it then wait for the
 * search cache to refresh. Finally it reads the loaded objects and patches any whose instance ID
 * is 0 from the cache's seats of power. Separately, Poi_Persistent additions reported by the
 * search cache copy their instance IDs onto loaded objects of the same type within their extents,
 * and the layer is marked dirty for redraw.
 */
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using GameClient;
using GameShared;
using GameShared.Map;
using System.Collections.Generic;
using Turbine.Threading.Tasks;

namespace GameClient
{
    public class DynamicPoiLayer : PoiMapLayer
    {
        MapSearchCache mapSearchCache;
        /// <summary>
        /// Scratch list handed to the base lookup in HandleDataUpdated; the same list is reused for
        /// every addition rather than allocated each time.
        /// </summary>
        IList<IMapObject> loadedObjectsInArea;
        CombatMapModel mapModel;

        public DynamicPoiLayer(MapLayerMetadata layerMetadata, IFileInputLocator inputLocator, IDeserializer<RStarTree<IMapObject>> deserializer, ITaskScheduler scheduler) : base(layerMetadata, inputLocator, deserializer, scheduler)
        {
            loadedObjectsInArea = new List<IMapObject>();
            mapSearchCache = mapSearchCache = Turbine.ServiceProviderExtensions.GetRequiredService<MapSearchCache>(Turbine.ServiceProvider.Current);
            // The subscription is held until Dispose removes it.
            mapSearchCache.Updated += MapSearchCache_Updated;
        }

        /// <summary>
        /// Resolved on first use, not in the constructor, so the CombatMapModel service only has to
        /// be registered by the time the first query runs.
        /// </summary>
        private CombatMapModel MapModel
        {
            get
            {
                if (mapModel == null)
                {
                    mapModel = Turbine.ServiceProviderExtensions.GetRequiredService<CombatMapModel>(Turbine.ServiceProvider.Current);
                }
                return mapModel;
            }
        }

        public void Dispose()
        {
            mapSearchCache.Updated -= MapSearchCache_Updated;
        }

        public override IPromise<IEnumerable<IMapObject>> GetObjectsInAreaDeferred(MapRect rect, IList<IMapObject> listToFill = null)
        {
            return base.LoadDeferred(rect).ThenWaitFor(m_scheduler, () => {
                // Areas outside the area of interest skip the search-cache refresh and are
                // answered from what the base layer already holds.
                if (!MapModel.AreaOfInterest.Intersects(rect))
                {
                    return Promise.Success;
                }
                return mapSearchCache.UpdateCacheIfNeeded(rect);
            }).Then(m_scheduler, () =>
            {
                // Runs on m_scheduler once the base load and any cache refresh have finished.
                IEnumerable<IMapObject> results = base.GetLoadedObjectsInArea(rect, listToFill);

                //We have a weird bug where seats of power are not being updated by the
                //search cache layer properly. This means that they contain instance ID 0.
                //Our fallback is to poll the map cache itself which is correct. This isn't
                //really thread safe if more than one query is happening concurrently
                foreach (IMapObject result in results)
                {
                    CheckAndUpdateIID(result);
                }

                return results;
            });
        }

        private void MapSearchCache_Updated(object sender, MapSearchCacheUpdatedEventArgs args)
        {
            if(args.WasUpdated(MapLayerType.Poi_Persistent))
            {
                HandleDataUpdated(args.GetDetails(MapLayerType.Poi_Persistent));
            }
        }

        private void CheckAndUpdateIID(IMapObject sopObject)
        {
            // Objects with a nonzero instance ID are left untouched; only 0 triggers the lookup.
            if(sopObject.InstanceID != 0)
            {
                return;
            }

            // The first seat of power with the same TypeID wins, and with no match the ID stays 0.
            // Example: an object with TypeID 7 and ID 0 takes the instance ID of the first loaded
            // seat whose TypeID is 7.
            foreach(SeatOfPowerNode sop in mapSearchCache.GetLoadedSeatsOfPower())
            {
                if(sopObject.TypeID != sop.TypeID)
                {
                    continue;
                }

                sopObject.InstanceID = sop.InstanceID;
                break;
            }
        }

        /// <summary>
        /// Only Added entries are used. Each one searches the loaded objects inside its own extents
        /// and gives its InstanceID to the first object with a matching TypeID, so the layer's
        /// objects are not added, removed or replaced here.
        /// </summary>
        private void HandleDataUpdated(MapObjectsUpdatedEventArgs args)
        {
            foreach(IMapObject addition in args.Added)
            {
                IEnumerable<IMapObject> previousObjects = base.GetLoadedObjectsInArea(addition.Extents, loadedObjectsInArea);
                foreach(IMapObject previousObject in previousObjects)
                {
                    if(previousObject.TypeID != addition.TypeID)
                    {
                        continue;
                    }

                    previousObject.InstanceID = addition.InstanceID;
                    break;
                }
            }

            // Redraw is requested even when no additions matched.
            MapPresenter.Current.DirtyLayer(MapLayerType.Poi_Persistent);
        }
    }
}
