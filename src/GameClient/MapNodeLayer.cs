/*
 * Exposes one kind of map node, chosen by MapLayerType, from the shared map search cache. Queries
 * ask the cache to refresh the area and then read a local RStarTree of loaded objects under a
 * lock. When the cache reports changes for this layer type, subscribers to Updated are notified.
 * The tree is then brought in line, applying removals, then additions, then updates. Last, the map
 * presenter is told to redraw the layer.
 */
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using GameClient;
using GameShared;
using GameShared.Map;
using System;
using System.Collections.Generic;

namespace GameClient
{
    public class MapNodeLayer : IUpdateNotifierMapLayer, IDisposable
    {
        private MapLayerType layerType;
        private MapSearchCache mapSearchCache;
        private RStarTree<IMapObject> loadedObjects = new RStarTree<IMapObject>();

        public event EventHandler<MapObjectsUpdatedEventArgs> Updated;

        protected ILogger Log { get; set; }

        public MapNodeLayer(MapRect sizeRect, MapLayerType _layerType)
        {
            Log = LogManager.GetLogger(GetType());

            Extents = sizeRect;
            layerType = _layerType;

            mapSearchCache = mapSearchCache = Turbine.ServiceProviderExtensions.GetRequiredService<MapSearchCache>(Turbine.ServiceProvider.Current);
            mapSearchCache.Updated += MapSearchCache_Updated;
        }

        public MapRect Extents { get; private set; }

        public IPromise<IEnumerable<IMapObject>> GetObjectsAtDeferred(MapCoord coord, IList<IMapObject> listToFill = null)
        {
            // A point query is an area query over an Epsilon-sized rectangle at coord.
            return GetObjectsInAreaDeferred(new MapRect(coord, MapCoordUtils.Epsilon, MapCoordUtils.Epsilon), listToFill);
        }

        public IPromise<IEnumerable<IMapObject>> GetObjectsInAreaDeferred(MapRect rect, IList<IMapObject> listToFill = null)
        {
            return mapSearchCache.UpdateCacheIfNeeded(rect).Then(() =>
            {
                return GetLoadedObjectsInArea(rect, listToFill);
            });
        }

        public IEnumerable<IMapObject> GetLoadedObjectsInArea(MapRect rect, IList<IMapObject> listToFill = null)
        {
            // The lock keeps this read from overlapping HandleDataUpdated while it changes the
            // tree.
            lock (loadedObjects)
            {
                return loadedObjects.FindItemsInArea(rect, listToFill);
            }
        }

        private void MapSearchCache_Updated(object sender, MapSearchCacheUpdatedEventArgs args)
        {
            if(args.WasUpdated(layerType))
            {
                HandleDataUpdated(args.GetDetails(layerType));
            }
        }

        protected virtual void HandleDataUpdated(MapObjectsUpdatedEventArgs args)
        {
            lock (loadedObjects)
            {
                // Subscribers are called first, while the lock is held and before the tree
                // reflects this change.
                OnUpdated(args);

                foreach (IMapObject removedObject in args.Removed)
                {
                    loadedObjects.Remove(removedObject);
                }

                foreach (IMapObject newObject in args.Added)
                {
                    loadedObjects.Add(newObject);
                }

                foreach (IMapObject updatedObject in args.Updated)
                {
                    loadedObjects.Update(updatedObject);
                }
            }

            // Called after the lock is released.
            MapPresenter.Current.DirtyLayer(layerType);
        }

        private void OnUpdated(MapObjectsUpdatedEventArgs eventArgs)
        {
            if (Updated != null)
            {
                Updated(this, eventArgs);
            }
        }

        public IPromise LoadDeferred(MapRect rect)
        {
            // Drops the results; callers only wait for the load to finish.
            return GetObjectsInAreaDeferred(rect, null).Then((list) => { });
        }

        public void Dispose()
        {
            mapSearchCache.Updated -= MapSearchCache_Updated;
        }
    }
}
