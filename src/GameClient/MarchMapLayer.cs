/*
 * Presents marches held in the MarchMapObjectCache as a map layer. Area queries inside the cache's
 * current rectangle are answered from memory; others ask the cache to load the new area first.
 * Both paths can copy results into a caller's list. Cache change events are re-raised as this
 * layer's Updated event with the layer as sender, and Dispose removes that forwarding.
 */
using Turbine.Threading.Deferrable;
using GameClient;
using GameShared.Map;
using MarchServiceClient;
using System.Collections.Generic;
using System.Linq;

namespace GameClient
{
    public class MarchMapLayer : IUpdateNotifierMapLayer, System.IDisposable
    {
        private MapRect extents;

        /// <summary>
        /// Field initialisers run before the constructor body, so the cache is already set when the
        /// constructor subscribes to it.
        /// </summary>
        MarchMapObjectCache cache = Turbine.ServiceProviderExtensions.GetService<MarchMapObjectCache>(Turbine.ServiceProvider.Current);

        public MarchMapLayer(MapRect sizeRect) {
            extents = sizeRect;

            Cache.Updated += HandleUpdated;
        }

        public MapRect Extents {
            get { return extents; }
        }

        public MarchService MarchServce {
            // Yields null if the registered IMarchService is not a MarchService.
            get { return Turbine.ServiceProviderExtensions.GetRequiredService<IMarchService>(Turbine.ServiceProvider.Current) as MarchService; }
        }

        private void HandleUpdated (object sender, MapObjectsUpdatedEventArgs updatedObjects)
        {
            OnUpdated(updatedObjects);
        }

        private void OnUpdated(MapObjectsUpdatedEventArgs updatedObjects)
        {
            if(Updated != null)
            {
                Updated(this, updatedObjects);
            }
        }

        public event System.EventHandler<MapObjectsUpdatedEventArgs> Updated;

        public MarchMapObjectCache Cache {
            get { return cache; }
        }

        public IPromise<IEnumerable<IMapObject>> GetObjectsAtDeferred (MapCoord coord, IList<IMapObject> listToFill = null)
        {
            return GetObjectsInAreaDeferred(new MapRect(coord, MapCoordUtils.Epsilon, MapCoordUtils.Epsilon), listToFill);
        }

        public IPromise<IEnumerable<IMapObject>> GetObjectsInAreaDeferred (MapRect areaRect, IList<IMapObject> listToFill = null)
        {
            // A fully covered area needs no load; float.Epsilon is passed as the tolerance.
            if(cache.Rect.Contains(areaRect, float.Epsilon))
            {
                return Deferred.Start(() =>
                {
                    return GetLoadedObjectsInArea(areaRect, listToFill);
                });
            }
		
		// Results from the cache refresh are not filtered again by areaRect.
		return cache.UpdateCacheDeferred (areaRect).Then (results => FillAndReturnAllResults (results, listToFill));
        }

	private IEnumerable<IMapObject> FillAndReturnAllResults(IEnumerable<IMapObject> results, IList<IMapObject> listToFill = null)
        {
            // With no list, the results are returned as they are. Otherwise the list is cleared
            // and refilled, so its old contents are lost.
            if (listToFill == null)
            {
                return results;
            }

            listToFill.Clear();
            foreach(IMapObject obj in results)
            {
                listToFill.Add(obj);
            }
            return listToFill;
        }

        public IEnumerable<IMapObject> GetLoadedObjectsInArea(MapRect areaRect, IList<IMapObject> listToFill = null)
        {
            // An area equal to the cache rectangle returns every cached march without an
            // intersection test.
            if(cache.Rect.Equals(areaRect))
            {
                return FillAndReturnAllResults(cache.CachedMapObjects.Cast<IMapObject>(), listToFill);
            }

            if (listToFill == null)
            {
                listToFill = new List<IMapObject>();
            }
            // A caller's list is always cleared before filling, and a new one is made when none is
            // given.
            listToFill.Clear();

            // The loop casts every cached object to MarchMapObject, so any other type would throw
            // InvalidCastException.
            foreach (MarchMapObject obj in cache.CachedMapObjects)
            {
                if (!areaRect.Intersects(obj.Extents))
                {
                    continue;
                }
                listToFill.Add(obj);
            }
            return listToFill;
        }

        public IPromise LoadDeferred(MapRect rect)
        {
            return GetObjectsInAreaDeferred(rect).Then((list) => { });
        }

        public void Dispose()
        {
            if(Cache != null)
            {
                Cache.Updated -= HandleUpdated;
            }
        }
    }
}
