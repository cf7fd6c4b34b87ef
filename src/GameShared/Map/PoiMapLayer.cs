/*
 * Holds a layer's points of interest in an RStarTree that is filled once from the single file
 * "poiData", read through the input locator and the deserializer. Every deferred query first calls
 * LoadDeferred, which shares one in-flight loading promise under a lock so that concurrent callers
 * trigger only one read. When the load finishes, the stream is disposed and the tree is replaced.
 * If the load fails, the layer logs the error and falls back to an empty tree. In both cases the
 * layer is marked loaded, so a failed load is never retried.
 */
using System.Collections.Generic;
using System;
using System.IO;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

namespace GameShared.Map
{
    /// <summary>
    /// Contains information about MapObjects.
    /// Map objects are things that aren't part of the terrain itself. They're locations that hold poi types.
    /// </summary>
    public class PoiMapLayer : IMapLayer
    {
        protected MapLayerMetadata m_metadata;
        protected ITaskScheduler m_scheduler;

        /// <summary>
        /// This single file name is passed to the locator for every instance, whatever area is
        /// requested.
        /// </summary>
        public static readonly string Filename = "poiData";

        private MapRect m_extents;
        private RStarTree<IMapObject> m_pois;
        private IFileInputLocator m_inputLocator;
        private IDeserializer<RStarTree<IMapObject>> m_deserializer;
        /// <summary>
        /// Set only while a load is running, and cleared when that load finishes.
        /// </summary>
        private IPromise m_loadingPromise;
        /// <summary>
        /// Once this is true, LoadDeferred returns Promise.Success without taking the lock.
        /// </summary>
        private bool m_loaded;
        private object m_lock;

        public PoiMapLayer(MapLayerMetadata layerMetadata, IFileInputLocator inputLocator, IDeserializer<RStarTree<IMapObject>> deserializer, ITaskScheduler scheduler)
        {
            // Starts with an empty tree so that queries made before loading see no objects instead
            // of null.
            m_pois = new RStarTree<IMapObject>();

            m_metadata = layerMetadata;
            // UpdateExtents reads m_metadata, so it must run after that field is assigned.
            UpdateExtents();

            m_inputLocator = inputLocator;
            m_deserializer = deserializer;
            m_scheduler = scheduler;
            m_loadingPromise = null;
            m_loaded = false;
            m_lock = new object();
        }

        public MapRect Extents { get { return m_extents; } }

        protected RStarTree<IMapObject> Pois
        {
            get { return m_pois; }
            set { m_pois = value; }
        }

        #region Retrieving data functions

        public IPromise<IEnumerable<IMapObject>> GetObjectsAtDeferred(MapCoord coord, IList<IMapObject> listToFill = null)
        {
            // Turns a point lookup into an area query over an epsilon-sized rectangle at the
            // coordinate.
            MapRect coordRect = new MapRect(coord, float.Epsilon, float.Epsilon);
            return GetObjectsInAreaDeferred(coordRect, listToFill);
        }

        public virtual IPromise<IEnumerable<IMapObject>> GetObjectsInAreaDeferred(MapRect rect, IList<IMapObject> listToFill = null)
        {
            return LoadDeferred(rect).Then(m_scheduler, () => GetLoadedObjectsInArea(rect, listToFill));
        }

        public IEnumerable<IMapObject> GetLoadedObjectsInArea(MapRect rect, IList<IMapObject> listToFill = null)
        {
            // Does not load anything; it searches whatever tree is current, which may still be the
            // empty one.
            return m_pois.FindItemsInArea(rect, listToFill);
        }
        #endregion

        #region Loading 
        public IPromise LoadDeferred(MapRect rect)
        {
            IPromise promise;

            if (m_loaded)
            {
                promise = Promise.Success;
            }
            else
            {
                lock (m_lock)
                {
                    // A caller arriving while a load is pending gets the same promise back.
                    promise = m_loadingPromise;
                    if (promise == null)
                    {
                        // Captured by both lambdas so the stream can be disposed whether
                        // deserialization succeeds or fails.
                        Stream inputStream = null;

                        promise = m_loadingPromise = m_inputLocator.GetInputStream(m_scheduler, Filename)
                            .ThenWaitFor(stream =>
                            {
                                inputStream = stream;
                                return m_deserializer.DeserializeDeferred(inputStream, m_scheduler);
                            })
                            .Always((result, exc) =>
                            {
                                if (inputStream != null)
                                {
                                    inputStream.Dispose();
                                    inputStream = null;
                                }

                                m_loadingPromise = null;

                                if (exc == null)
                                {
                                    m_pois = result;
                                    m_loaded = true;
                                }
                                else
                                {
                                    OnException(exc);
                                }
                            })
                            .ToTypeless();
                    }
                }
            }

            return promise;
        }
        #endregion

        /// <summary>
        /// Leaves the layer marked loaded with no POIs, so later calls succeed immediately.
        /// </summary>
        void OnException(Exception exception)
        {
            Console.WriteLine("Failed to load POI data: " + exception.Message);
            Console.WriteLine("Defaulting to empty POI layer...");
            m_pois = new RStarTree<IMapObject>();
            m_loaded = true;
            m_loadingPromise = null;
        }

        void UpdateExtents()
        {
            // For example, MaxCoords (99,49) gives a rectangle from (0,0) to (100,50).
            m_extents = MapRect.MinMaxRect(new MapCoord(0, 0), m_metadata.MaxCoords + new MapCoord(1, 1));
        }
    }
}
