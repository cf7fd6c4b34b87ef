using System;
using System.Collections.Generic;
using System.Threading;
using GameClient.Map;
using GameShared;
using GameShared.Map;
using ToolsShared.MapGeneration;
using Turbine;
using Turbine.Threading.Deferrable;
using GameShared.MapGeneration;
using GameShared.Serialization;
using Turbine.Threading.Tasks;
using UnityEngine;

namespace GameClient.MapGeneration
{
    /// <summary>
    /// A component that encapsulates the info map and allows the callee to verify that all steps have been completed
    /// before progressing.
    /// </summary>
    public class CombatMapGenerator : MonoBehaviour
    {
        /// <summary>
        /// Raised on the Unity thread once all previous layers have loaded and the inputs have been
        /// prepared again.
        /// </summary>
        event Action m_loadingCompleted;
        event Action m_loadingStarted;

        [SerializeField] private CombatMapGenerationInitializer m_inputSource;
        private object m_generatedMapLock = new object();
        private IGeneratedMap m_generatedMap;
        private IMapGenerator m_mapGenerator;
        private Thread m_mapGenThread;
        private Action m_onMapGenStarted;
        private Action m_onMapGenComplete;

        private object m_exceptionLock = new object();
        private Exception m_exception;

        private object m_logInfoLock = new object();
        private Queue<string> m_logInfo = new Queue<string>();

        /// <summary>
        /// Replaced wholesale by BeginPreviousLayerCreation and filled from promise continuations,
        /// so adds lock on the dictionary itself.
        /// </summary>
        private Dictionary<MapLayerType, IGeneratedMapLayer> m_previousLayers = new Dictionary<MapLayerType, IGeneratedMapLayer>();
        /// <summary>
        /// GenerateMap refuses to run until this is set and completed, so one of the preload paths
        /// must run first.
        /// </summary>
        private IPromise m_loadPromise;

        private IUnityTaskScheduler unityScheduler;

        private void Start()
        {
            // Resolved in Start, so LoadPreviousLayers called before Start would schedule its
            // continuation on a null scheduler.
            unityScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
        }

        private void OnDestroy()
        {
            // null out any handlers to prevent unintended behavior while destroyed
            m_onMapGenStarted = null;
            m_onMapGenComplete = null;
            m_loadingCompleted = null;
            m_loadingStarted = null;
        }

        /// <summary>
        /// Run the map generation step.
        /// </summary>
        public void GenerateMap()
        {
            // A non-null thread means a run is active; Update clears it in OnFinished once the
            // thread is no longer alive.
            if (null != m_mapGenThread)
            {
                Debug.LogError("Map generation already in progress.");
                return;
            }
            // Null here means neither IgnorePreviousLayers nor a load ever ran; ignoring previous
            // layers still sets a promise.
            if(m_loadPromise == null)
            {
                throw new Exception("Preloading never occurred. Cannot generate map without preloaded layers, or explicitly ignoring preloading.");
            }
            if(!m_loadPromise.IsCompleted)
            {
                throw new Exception("Preloading is not finished yet, unable to load the previous layers");
            }

            IMapGenerationInputs inputs = PrepareInputsForGeneration();
            OnStarted();
            
            // start map generation in separate thread
            m_mapGenThread = new Thread(() => this.GenerateMapInternal(inputs));
            m_mapGenThread.Start();
        }

        private IMapGenerationInputs PrepareInputsForGeneration()
        {
            IMapGenerationInputs inputs = m_inputSource.ConstructInputs();
            // The worker may log from its own thread; messages queue under m_logInfoLock and are
            // printed by Update on the main thread.
            m_inputSource.RegisterLoggerMethod(LogInfo); // register our logging method to allow thread-safe logging
            InitGenerators(inputs);
            // The map field is read by other members, so replacing it takes the same lock.
            lock (m_generatedMapLock)
            {
                m_generatedMap = InitMapWithPreviousLayers();
            }

            return inputs;
        }

        private IGeneratedMap InitMapWithPreviousLayers()
        {
            return m_mapGenerator.InitMapWithPreloadedLayers(m_previousLayers);
        }

        /// <summary>
        /// Register a callback to receive a notification when a load process starts.
        /// </summary>
        /// <param name="handler">Invoked when loading begins.</param>
        public void RegisterForLoadStartEvent(Action handler)
        {
            m_loadingStarted += handler;
        }
        /// <summary>
        /// Register a callback to receive a notification when all layer loads are complete.
        /// </summary>
        /// <param name="handler">Invoked when all layer loads have completed.</param>
        public void RegisterForLoadCompleteEvent(Action handler)
        {
            m_loadingCompleted += handler;
        }

        /// <summary>
        /// Deregister a callback from the load start event.
        /// </summary>
        public void DeregisterForLoadStartEvent(Action handler)
        {
            m_loadingStarted -= handler;
        }

        /// <summary>
        /// Deregister a callback from the load complete event.
        /// </summary>
        public void DeregisterForLoadCompleteEvent(Action handler)
        {
            m_loadingCompleted -= handler;
        }

        /// <summary>
        /// Allow the generation step to proceed without loading layers from the previous generation.
        /// </summary>
        public void IgnorePreviousLayers()
        {
            Debug.Log("Ignoring old data...");
            BeginPreviousLayerCreation();
            // An empty dictionary makes WhenAll resolve with no layer loads, so the completion
            // callbacks still fire.
            LoadPreviousLayers(new Dictionary<MapLayerType, IGeneratedMapLayer>());
        }

        private void BeginPreviousLayerCreation()
        {
            OnLoadStarted();
            // A fresh dictionary per load means a layer type loaded earlier does not throw as a
            // duplicate key on Add.
            m_previousLayers = new Dictionary<MapLayerType, IGeneratedMapLayer>();
        }

        /// <summary>
        /// Fire the load start callbback.
        /// </summary>
        private void OnLoadStarted()
        {
            if (null != m_loadingStarted)
            {
                m_loadingStarted();
            }
        }

        /// <summary>
        /// Initialize the the previous layers to the game's best representation of the most recently generated map.
        /// </summary>
        public void InitPreviousLayers()
        {
            BeginPreviousLayerCreation();
            // The map editor's modifiable map is what the game holds of the last generated map.
            IModifiableLayeredMap map = MapEditor.CurrentEditor.ModifiableMap;
            Dictionary<MapLayerType, IGeneratedMapLayer> layers = new Dictionary<MapLayerType, IGeneratedMapLayer>();
            foreach (MapLayerType type in map.GetLayerTypes())
            {
                layers.Add(type, map.GetModifiableLayer(type));
            }
            LoadPreviousLayers(layers);
        }

        private void AddLoadedLayer(MapLayerType type, IGeneratedMapLayer layer)
        {
            // Load continuations may finish on other threads, so Add is serialized; a duplicate
            // type would throw here.
            lock (m_previousLayers)
            {
                m_previousLayers.Add(type, layer);
            }
        }

        /// <summary>
        /// Initiate the load process for the previous map generations' layers.
        /// </summary>
        private void LoadPreviousLayers(Dictionary<MapLayerType, IGeneratedMapLayer> preloadedLayers)
        {
            IList<IPromise> promises = new List<IPromise>();
            foreach (KeyValuePair<MapLayerType, IGeneratedMapLayer> kvp in preloadedLayers)
            {
                MapLayerType type = kvp.Key;
                IGeneratedMapLayer layer = kvp.Value;
                // Locals copied out of the pair so each continuation registers its own type and
                // layer.
                promises.Add(layer.LoadDeferred(layer.Extents).Then(() => AddLoadedLayer(type, layer)));
            }

            m_loadPromise = Deferred.WhenAll(promises)
                .Then(unityScheduler, () =>
                {
                    PrepareInputsForGeneration();
                    OnLoadCompleted();
                })
                .Catch((Exception ex) =>
                {
                    Debug.Log("Error: could not load map: " + ex);
                    // Rethrown after logging so the promise stays faulted rather than counting as
                    // loaded.
                    throw ex;
                });
        }

        /// <summary>
        /// Run the OnLoadCompleted callback.
        /// </summary>
        private void OnLoadCompleted()
        {
            Debug.Log("Done initializing data, ready to generate stuff!");
            if (null != m_loadingCompleted)
            {
                m_loadingCompleted();
            }
        }

        /// <summary>
        /// Initialize the internal generation strategies with the input source.
        /// </summary>
        private void InitGenerators(IMapGenerationInputs inputs)
        {
            // Each layer writes its chunks and its metadata where its settings name.
            ITerrainLayerMapGenSettings terrainSettings = inputs.Settings.GetLayerSettings<ITerrainLayerMapGenSettings>();
            IStaticDataWriter<MapLayerMetadata> metadataSerializer = new MapLayerMetadataSerializer(new CompactJsonSerializer());
            IStaticDataWriter<IChunkable<GeneratedTerrainChunk>> terrainSerializer = new MapChunkSerializer<GeneratedTerrainChunk>(new TerrainChunkBinarySerializer(),
                new OnePerFileChunkLocator(terrainSettings.Filepath, terrainSettings.ChunkFilenamePrefix, terrainSettings.ChunkFilenameExtension));
            // The deco generator reads the map's extents from a BIOME layer, which no generator
            // here makes, so only the terrain is generated.
            m_mapGenerator = new LayeredMapGenerator(new List<IMapLayerGenerator> { new TerrainMapLayerGenerator(terrainSerializer, metadataSerializer) });
        }

        /// <summary>
        /// Thread-safe logging method for the generation job.
        /// </summary>
        private void LogInfo(string message)
        {
            lock (m_logInfoLock)
            {
                m_logInfo.Enqueue(message);
            }
        }

        /// <summary>
        /// Run the algorithm(s) of choice to generate the map described by the input(s).
        /// </summary>
        private void GenerateMapInternal(IMapGenerationInputs inputs)
        {
            try
            {
                IGeneratedMap generatedMap = m_mapGenerator.GenerateMap(inputs);
                lock (m_generatedMapLock)
                {
                    m_generatedMap = generatedMap;
                }
            }
            catch (Exception ex)
            {
                // Printed by Update on the main thread.
                lock (m_exceptionLock)
                {
                    m_exception = ex;
                }
            }
        }

        /// <summary>
        /// Save off the generated map.
        /// </summary>
        public void SaveMap()
        {
            // Null until inputs are prepared; SaveMap then only logs instead of throwing.
            if (null == m_generatedMap)
            {
                Debug.LogError("Error: no map generated yet.");
                return;
            }

            m_generatedMap.WriteStaticData();
        }

        /// <summary>
        /// Print any message and swallow any exception that might have occurred in the
        /// generation thread.
        /// </summary>
        void Update()
        {
            // Polled each frame because the worker thread cannot call Unity APIs or handlers
            // itself.
            if (null != m_mapGenThread)
            {
                PrintQueuedMessages();

                // Queued messages are flushed before the finish check so the last worker logs
                // print before the completion handlers run.
                if (!m_mapGenThread.IsAlive)
                {
                    PrintExceptionIfAny();
                    OnFinished();
                }
            }
        }

        /// <summary>
        /// Register an action to be executed when map generation is complete.
        /// </summary>
        public void RegisterOnMapGenerated(Action handler)
        {
            // Removing first makes registration idempotent: a repeated handler is called only
            // once.
            m_onMapGenComplete -= handler;
            m_onMapGenComplete += handler;
        }

        /// <summary>
        /// Unregister an action from being executed when map generation is complete.
        /// </summary>
        public void UnregisterOnMapGenerated(Action handler)
        {
            m_onMapGenComplete -= handler;
        }

        // logic to run when map generation is complete
        private void OnFinished()
        {
            // Cleared before the handlers run so a handler may start a new generation.
            m_mapGenThread = null;

            if (null != m_onMapGenComplete)
            {
                m_onMapGenComplete();
            }

            m_inputSource.UnregisterLoggerMethod(LogInfo); // de-register our logging method
        }

        /// <summary>
        /// Register an action to be executed when map generation starts
        /// </summary>
        public void RegisterOnMapGenerationStart(Action handler)
        {
            m_onMapGenStarted -= handler;
            m_onMapGenStarted += handler;
        }

        /// <summary>
        /// Unregister an action from being executed when map generation starts
        /// </summary>
        public void UnregisterOnMapGenerationStart(Action handler)
        {
            m_onMapGenStarted -= handler;
        }

        // logic to run when map generation starts
        private void OnStarted()
        {
            if (null != m_onMapGenStarted)
            {
                m_onMapGenStarted();
            }
        }



        /// <summary>
        /// Thread-safe printing for the exception on the UI thread, as well
        /// as the thread-safe nulling out of the exception to stop double-printing.
        /// </summary>
        private void PrintExceptionIfAny()
        {
            lock (m_exceptionLock)
            {
                if (null != m_exception)
                {
                    Debug.LogError("Error: Exception occurred while creating map:");
                    Debug.LogException(m_exception);
                    AggregateException aggregateException = m_exception as AggregateException;
                    if (null != aggregateException)
                    {
                        HandleAggregateException(aggregateException);
                    }
                    // Cleared under the lock so the same exception is not printed on a later
                    // frame.
                    m_exception = null;
                }
            }
        }

        /// <summary>
        /// Log exceptions contained in an aggregate exception.
        /// </summary>
        private void HandleAggregateException(AggregateException aggregateException)
        {
            aggregateException.Handle(ex =>
            {
                if (null != ex)
                {
                    Debug.LogException(ex);
                }
                // Returning true marks every inner exception handled, so Handle does not rethrow.
                return true; // unused really, but we need to return a bool.
            });
        }

        /// <summary>
        /// Print the entire log message queue to the console.
        /// </summary>
        private void PrintQueuedMessages()
        {
            lock (m_logInfoLock)
            {
                // Drains the whole queue under the lock, so the worker blocks on logging while it
                // prints.
                while (m_logInfo.Count > 0)
                {
                    string info = m_logInfo.Dequeue();
                    Debug.Log(info);
                }
            }
        }

        /// <summary>
        /// Retrieve the last generated map.
        /// </summary>
        public IGeneratedMap GetGeneratedMap()
        {
            return m_generatedMap;
        }

        /// <summary>
        /// Retrieve the deferred terrain element of the last generated map.
        /// </summary>
        public IDeferredTerrain GetGeneratedTerrain()
        {
            // Throws NullReferenceException if no map has been set; returns null if the terrain
            // layer is not an IDeferredTerrain.
            return m_generatedMap.GetLayer(MapLayerType.Terrain) as IDeferredTerrain;
        }
    }
}
