/*
 * Holds one map selection: the tapped coordinate, the map object picked there, the terrain under
 * it, the derived node type and the clickable rectangle, and raises a property-change notification
 * as each is set. SetSelectedMapCoord drives it: it stores the coordinate, reads the terrain layer
 * asynchronously, then walks the dynamic layers for the first loaded object whose interactable
 * area contains the one-unit tap rectangle and assigns it to SelectedMapNode. That setter
 * recomputes the rect and resource fields, subscribes to map-cache updates and re-derives
 * SelectedNodeType, whose setter fires the DataPopulated callbacks. The seat-of-power owner
 * subscription is dropped at the start of each node change, and both subscriptions are dropped on
 * dispose.
 */
using Turbine.ComponentModel;
using GameShared;
using GameShared.Map;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using System;
using Turbine.Logging;
using Turbine;
using GameClient.SeatsOfPower;
using Turbine.Threading.Tasks;
using Turbine.Threading.Deferrable;

namespace GameClient.Map
{
    public class MapSelectionData : DisposableNotificationObject
    {
        #region Delegates

        const string EMPTY_TIME_STRING = "--:--:--";

        #endregion

        #region Fields

        /// <summary>
        /// Used only to report errors from the deferred selection chain in SetSelectedMapCoord.
        /// </summary>
        private ILogger log;

        private SeatOfPowerTable sopTable;

        /// <summary>
        /// Invoked from the SelectedNodeType setter. RegisterForDataPopulated adds each callback at
        /// most once.
        /// </summary>
        private Action DataPopulated;

        private NodeTypeLookupService nodeTypeService;

        /// <summary>
        /// Its Updated event re-derives the node type of the selected node; TrySelectSoP resolves
        /// its own instance from the service provider instead of using this field.
        /// </summary>
        private MapSearchCache mapSearchCache;
        /// <summary>
        /// Scheduler that both Then continuations in SetSelectedMapCoord run on.
        /// </summary>
        private IUnityTaskScheduler taskScheduler;
        /// <summary>
        /// Its layered map supplies the terrain layer and the dynamic layers searched on each
        /// selection.
        /// </summary>
        private CombatMapModel combatMapModel;

        #endregion Fields

        #region Properties

        private MapCoord? selectedMapCoord;
        private IMapObject selectedMapNode;
        private IMapObject selectedTerrainObject;
        private NodeTypeMetadata selectedNodeType;
        /// <summary>
        /// After a node change this holds the node's interactable area, or a 1x1 rect at the
        /// coordinate, or null when neither a node nor a coordinate is set.
        /// </summary>
        private MapRect? selectedMapRect;
        private bool hasQuantity;
        private string resourceIcon;

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Every dependency is resolved at construction, so the services and static tables must be
        /// available before any instance is made, including a clone, because the clone constructor
        /// chains here.
        /// </summary>
        public MapSelectionData()
        {
            log = ServiceProvider.Current.GetRequiredService<ILogManager>().GetLogger<MapSelectionData>();

            sopTable = StaticDataProvider.Get<SeatOfPowerTable>();
            nodeTypeService = ServiceProvider.Current.GetRequiredService<NodeTypeLookupService>();
            mapSearchCache = ServiceProvider.Current.GetRequiredService<MapSearchCache>();
            taskScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
            combatMapModel = ServiceProvider.Current.GetRequiredService<CombatMapModel>();
        }

        /// <summary>
        /// Used for deep cloning selection data, e.g. for hitting ESC.
        /// </summary>
        public MapSelectionData(MapSelectionData other)
            : this()
        {
            // Values go straight into the fields, so no setter side effects run: no rect
            // recalculation, no event subscription and no DataPopulated call. The terrain object,
            // quantity flag and resource icon are not copied.
            selectedMapCoord = other.SelectedMapCoord;
            //current rect exists only for sops, only time clone is usefull.
            selectedMapRect = other.SelectedMapRect;


            selectedMapNode = other.SelectedMapNode;
            selectedNodeType = other.SelectedNodeType;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Detaches the map-cache handler and, if the current node is a seat of power, its
        /// owner-entry handler, so the shared services stop calling back into this instance.
        /// </summary>
        protected override void OnDisposed()
        {
            base.OnDisposed();

            UnregisterForMapUpdates();
            UnregisterForSeatOfPowerOwnerUpdates();
        }

        /// <summary>
        /// This method will register a function to be called when the selection data has all the required data populated. 
        /// Effectively this will be called when a node type is assigned. If selection is cleared this will be called with SelectedNodeType = null   
        /// You can use Unity corutines to execute a cycle after this point if required.
        /// </summary>
        /// <param name="callback"></param>
        public void RegisterForDataPopulated(Action callback)
        {
            // Removing before adding keeps a callback from being registered twice. Removing a
            // delegate that is not in the list leaves it unchanged.
            DataPopulated -= callback;
            DataPopulated += callback;
        }

        public void UnregisterForDataPopulated(Action callback)
        {
            DataPopulated -= callback;
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// The setter is private: only SetSelectedMapCoord and the reset in the SelectedNodeType
        /// setter change the coordinate.
        /// </summary>
        public MapCoord? SelectedMapCoord
        {
            get { return selectedMapCoord; }
            private set
            {
                SetProperty(ref selectedMapCoord, value, "SelectedMapCoord");
            }
        }

        public IMapObject SelectedMapNode
        {
            get { return selectedMapNode; }
            set
            {
                // Unregister runs before the node field is replaced, so it releases the previous
                // seat-of-power node's handler.
                UnregisterForSeatOfPowerOwnerUpdates();
                SetProperty(ref selectedMapNode, value, "SelectedMapNode");

                // Rect precedence: the node's interactable area, then a 1x1 rect at the
                // coordinate, then null. For example, coordinate (10,4) with no node gives
                // MapRect((10,4), 1, 1).
                if (SelectedMapNode != null)
                {
                    SelectedMapRect = MapSelectionUtils.GetInteractableArea(SelectedMapNode);
                }
                else if (SelectedMapCoord.HasValue)
                {
                    SelectedMapRect = new MapRect(SelectedMapCoord.Value, 1.0f, 1.0f);
                }
                else
                {
                    SelectedMapRect = null;
                }

                // The quantity flag and icon are recomputed before the node type is derived, so
                // they are already current when DataPopulated fires.
                UpdateNodeResourceData();
                if (selectedMapNode != null)
                {
                    // RegisterForMapUpdates unsubscribes first, so selecting one node after
                    // another never stacks handlers.
                    RegisterForMapUpdates();
                }
                // Assigns the derived type through the SelectedNodeType setter, which either fires
                // DataPopulated or clears the coordinate.
                HandleNodeSelectionChanged();
            }
        }

        public IMapObject SelectedTerrainObject
        {
            get { return selectedTerrainObject; }
            set { SetProperty(ref selectedTerrainObject, value, "SelectedTerrainObject"); }
        }

        public NodeTypeMetadata SelectedNodeType
        {
            get { return selectedNodeType; }
            set
            {
                // DataPopulated runs after SetProperty whether or not the value changed. A null
                // type while a coordinate is still set clears the coordinate instead of firing the
                // callbacks.
                SetProperty(ref selectedNodeType, value, "SelectedNodeType");

                //This fires only if there is a selected Node on the map.
                //Sometimes selected object does not exist in this case selected data should be empty.
                if (SelectedNodeType == null && SelectedMapCoord.HasValue)
                {
                    //Reset all data if selected node is deselected
                    SelectedMapCoord = null;
                }
                else if (DataPopulated != null)
                {
                    // Reached with a non-null type, or with a null type once the coordinate is
                    // already null. For example, SetSelectedMapCoord(null) nulls the coordinate,
                    // then the node, and the re-derived type lands here.
                    DataPopulated();
                }
            }
        }

        public MapRect? SelectedMapRect
        {
            get 
            { 
                return selectedMapRect; 
            }
            // The public setter lets MapSelectionModel write the rect directly; the
            // SelectedMapNode setter overwrites it on each node change.
            set { SetProperty(ref selectedMapRect, value, "SelectedMapRect"); }
        }

        public bool SelectedNodeHasQuantity
        {
            get { return hasQuantity; }
            private set { SetProperty(ref hasQuantity, value, "SelectedNodeHasQuantity"); }
        }

        public string ResourceIcon
        {
            get { return resourceIcon; }
            private set { SetProperty(ref resourceIcon, value, "ResourceIcon"); }
        }

        /// <summary>
        /// Looks up the node's type in the resources table, then that resource's item in the item
        /// table, and takes the item's sprite. A type with no resource entry gets an empty icon. A
        /// resource whose item is missing throws, and the exception propagates out of the
        /// SelectedMapNode setter.
        /// </summary>
        private void UpdateResourceIcon()
        {
            if (SelectedMapNode == null)
            {
                return;
            }

            var resourceMetaData = StaticDataProvider.Get<ResourcesSharedDataTable>().Get(SelectedMapNode.TypeID);
            if (resourceMetaData == null)
            {
                ResourceIcon = string.Empty;
                return;
            }

            var itemMetaData = StaticDataProvider.Get<ItemTable>().Get(resourceMetaData.ResourceItem);
            if (itemMetaData == null)
            {
                throw new Exception(string.Format("Error: cannot find resource item {0} in Item Table for resource node {1}", resourceMetaData.ResourceItem, selectedMapNode.TypeID));
            }

            ResourceIcon = itemMetaData.Sprite;
        }

        /// <summary>
        /// Quantified nodes set the flag and get a resource icon; any other node, including null,
        /// only sets the flag to false.
        /// </summary>
        private void UpdateNodeResourceData()
        {
            var quantityNode = SelectedMapNode as IQuantifiedMapNode;
            if (quantityNode != null)
            {
                SelectedNodeHasQuantity = true;
                UpdateResourceIcon();
            }
            else
            {
                SelectedNodeHasQuantity = false;
            }
        }

        #region Map Data

        /// <summary>
        /// Populate map data triggered by a New selection
        /// </summary>
        /// <param name="newCoord"></param>
        public void SetSelectedMapCoord(MapCoord? newCoord, Action callback = null)
        {
            // The coordinate is stored first, so the SelectedMapNode setter that runs later can
            // fall back to a 1x1 rect at it.
            SelectedMapCoord = newCoord;

            // A null coordinate clears the node synchronously and runs the callback at once; the
            // deferred lookup below is skipped.
            if (!SelectedMapCoord.HasValue)
            {
                SelectedMapNode = null;
                if (callback != null)
                {
                    callback();
                }
                return;
            }

            // Each candidate's interactable area must contain this one-unit rect at the tapped
            // coordinate.
            var tapRect = new MapRect(SelectedMapCoord.Value, 1.0f, 1.0f);

            //Get terrain info first, terrain can cover 2x2 area.              
            combatMapModel.LayeredMap.GetLayer(MapLayerType.Terrain).GetObjectsAtDeferred(SelectedMapCoord.Value).Then
            (
                taskScheduler,
                terrainObjects =>
                {
                    // Takes the first terrain object reported at the coordinate, or null if there
                    // is none. This runs before the node search, so the node-type lookup triggered
                    // there sees the new terrain.
                    foreach (var terrainObject in terrainObjects) //Assigning the first object.
                    {
                        SelectedTerrainObject = terrainObject;
                        return;
                    }

                    SelectedTerrainObject = null;
                })
                .Then
                (
                    taskScheduler, 
                    () =>
                    {
                        // Layers are scanned in MapUtils.DynamicLayers order, and the first object
                        // that TrySelectMapObject accepts wins; the remaining objects and layers
                        // are not checked.
                        foreach (var layerType in MapUtils.DynamicLayers)
                        {
                            var layer = combatMapModel.LayeredMap.GetLayer(layerType);

                            var loadedObjects = layer.GetLoadedObjectsInArea(tapRect);
                            foreach (var loadedObject in loadedObjects)
                            {
                                if (TrySelectMapObject(loadedObject, tapRect, layerType))
                                {
                                    return;
                                }
                            }
                        }

                        // When no layer yields an object, the node is cleared, which still
                        // re-derives the node type from the terrain and coordinate.
                        SelectedMapNode = null;
                    }
                ).Always(ex => 
                {
                    if (callback != null)
                    {
                        callback();
                    }
                }).Catch(ex => log.Error("Error Selecting map node: {0}", ex));
        }

        /// <summary>
        /// Accepts an object only when its interactable area contains the whole tap rect, within a
        /// Single.Epsilon tolerance. Objects on layers other than SeatOfPower are selected
        /// directly. SeatOfPower objects must resolve through TrySelectSoP; if that fails, the
        /// caller keeps searching.
        /// </summary>
        private bool TrySelectMapObject(IMapObject mapObject, MapRect tapRect, MapLayerType layerType)
        {
            if (mapObject == null)
            {
                return false;
            }
                                   
            var contained =  MapSelectionUtils.GetInteractableArea(mapObject).Contains(tapRect, Single.Epsilon);
            if (!contained)
            {
                return false;
            }

            if (layerType != MapLayerType.SeatOfPower)
            {
                SelectedMapNode = mapObject;
                return true;
            }
            
            if (TrySelectSoP(mapObject))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// The selection becomes the cached SeatOfPowerNode rather than the layer object passed in.
        /// It is made only when the cache knows the instance and the seat table has metadata for
        /// its type. The owner subscription must follow the setter, because the setter first drops
        /// the previous node's subscription and the register step casts the node now in the field.
        /// </summary>
        private bool TrySelectSoP(IMapObject mapObject)
        {
            // look up cached map results
            var searchCache = ServiceProvider.Current.GetRequiredService<MapSearchCache>();
            SeatOfPowerNode sopData;
            if (!searchCache.TryGetSeatOfPower(mapObject.InstanceID, out sopData))
            {
                return false;
            }
            
            SeatOfPowerMetadata sopMetadata;
            if (!sopTable.TryGet(sopData.TypeID, out sopMetadata))
            {
                return false;
            }
            
            SelectedMapNode = sopData;
            RegisterForSeatOfPowerOwnerUpdates();
            return true;
        }

        #endregion Map Data

        #region SeatOfPower Selection

        /// <summary>
        /// An owner change on the selected seat re-derives the node type, which fires DataPopulated
        /// again.
        /// </summary>
        private void SeatOfPowerEntry_OnUpdated(SeatsOfPowerModelEntry seat)
        {
            HandleNodeSelectionChanged();
        }

        #endregion SeatOfPower Selection

        #region Distance

        /// <summary>
        /// Distance in map coordinates from the home keep.
        /// </summary>
        public float NodeDistanceFromHome
        {
            // Measures from the home keep's position to the rect center, or to the coordinate when
            // there is no rect, and returns -1 when neither is set. For example, if GetDistSquared
            // returns 25, the result is 5.
            get
            {
                MapCoord targetCoord;

                if (SelectedMapRect.HasValue)
                {
                    targetCoord = SelectedMapRect.Value.Center;
                }
                else if (SelectedMapCoord.HasValue)
                {
                    targetCoord = SelectedMapCoord.Value;
                }
                else
                {
                    return -1.0f;
                }

                var home = PlayerModel.Current.MapHome;
                return Mathf.Sqrt(MapCoordUtils.GetDistSquared(home.location.Position, targetCoord));
            }
        }

        #endregion Distance

        #region Node Data/Timer

        // notifies when the node type has changed on the selected node.
        private void HandleNodeSelectionChanged()
        {
            // Passes the node, terrain and coordinate to the lookup service together, and routes
            // the result through the SelectedNodeType setter.
            SelectedNodeType = nodeTypeService.GetNodeTypeForNodeObject(SelectedMapNode, SelectedTerrainObject, SelectedMapCoord);            
        }

        /// <summary>
        /// The cache's Updated event covers all nodes, so only an update that names the selected
        /// node's instance re-derives its type.
        /// </summary>
        private void OnMapCacheUpdated(object sender, MapSearchCacheUpdatedEventArgs updatedEvent)
        {
            if (SelectedMapNode != null && updatedEvent.WasNodeUpdated(SelectedMapNode.InstanceID))
            {
                HandleNodeSelectionChanged();
            }
        }


        private void RegisterForMapUpdates()
        {
            UnregisterForMapUpdates();
            if (mapSearchCache != null)
            {
                mapSearchCache.Updated += OnMapCacheUpdated;
            }
        }

        private void UnregisterForMapUpdates()
        {
            if (mapSearchCache != null)
            {
                mapSearchCache.Updated -= OnMapCacheUpdated;
            }
        }

        #endregion Node Data/Timer
        #region SeatOfPower Owner

        private void RegisterForSeatOfPowerOwnerUpdates()
        {
            UnregisterForSeatOfPowerOwnerUpdates();
            // The cast is unchecked, so this may run only while SelectedMapNode is a
            // SeatOfPowerNode, as TrySelectSoP ensures.
            var sopNode = (SeatOfPowerNode)SelectedMapNode;
            
            // Entries are keyed by the seat's type ID, so register and unregister reach the same
            // entry for the same node.
            var entry = SeatsOfPowerModel.Current.GetOrCreateEntry(sopNode.TypeID);
            entry.OnUpdated += SeatOfPowerEntry_OnUpdated;
        }

        private void UnregisterForSeatOfPowerOwnerUpdates()
        {
            // Tests the node still in the field, so it must run before the field changes, as it
            // does at the start of the SelectedMapNode setter.
            if (SelectedMapNode is SeatOfPowerNode)
            {
                var sopNode = (SeatOfPowerNode)SelectedMapNode;

                var entry = SeatsOfPowerModel.Current.GetOrCreateEntry(sopNode.TypeID);
                entry.OnUpdated -= SeatOfPowerEntry_OnUpdated;
            }
        }

        #endregion SeatOfPower Owner

        #endregion Properties
    }
}
