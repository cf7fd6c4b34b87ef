/*
 * Searches the loaded map around the area of interest for a leveled node (a monster camp or a
 * resource node) within a level range, picks the candidate nearest the player's home, highlights
 * it and sends start, found and end analytics events. A search begins in StartSearchForNode, which
 * stores the layer, level range and type filter, sends the start event, subscribes to layer
 * updates, area-of-interest changes and map selection changes, and then runs a first pass. Each
 * pass refills the shared candidate list, lets SelectNode choose, and raises OnUpdate. StopSearch
 * ends a search when a caller asks, when the player selects the highlighted node, or when the game
 * leaves the combat map; it clears the selection, unsubscribes and raises OnSearchStopped. A
 * second search can't start while one is running.
 */
using System;
using System.Collections.Generic;
using GameShared;
using GameShared.Map;
using Turbine;
using Turbine.Logging;
using Turbine.ComponentModel;
using GameClient.Map;
using UnityEngine;
using UnityEngine.Events;

namespace GameClient
{
    [Service]
    public class NodeFinderService : NotificationObject, IInitializeService
    {
        /// <summary>
        /// StartSearchForQuestEntry checks this ripcord before starting; button and resource
        /// searches don't check it.
        /// </summary>
        public static readonly DataID NodeFinderRipcordID = DataID.GetOrCreate("ripcord_NodeFinder");
        /// <summary>
        /// Links the start, found and end analytics events of one search; StartSearchAnalytics
        /// replaces it each time a search starts.
        /// </summary>
        private Guid searchGuid = Guid.Empty;
        /// <summary>
        /// Defaults to true, so SelectNode keeps the first node it picks for the rest of the search
        /// instead of moving to a nearer one found later.
        /// </summary>
        private bool lockFirstSelection = true;
        
        /// <summary>
        /// Raised after every search pass, whether or not the selection changed.
        /// </summary>
        public UnityEvent OnUpdate = new UnityEvent();
        public UnityEvent OnSearchStarted = new UnityEvent();
        public UnityEvent OnSearchStopped = new UnityEvent();

        /// <summary>
        /// DataID.Invalid means no type filter, so any leveled node in the level range qualifies.
        /// </summary>
        private DataID targetNodeDef = DataID.Invalid;
        private MapLayerType targetMapLayerType = MapLayerType.MonsterCamps;
        private MapNodeLayer targetMapLayer;
        /// <summary>
        /// Counts every map object examined since the search began, including ones filtered out;
        /// reset to zero on start and stop.
        /// </summary>
        private int searchedNodeCount;

        ICommand beginSearchCommand;
        ICommand selectNodeOnMapCommand;
        
        private DateTime searchStartTime = DateTime.MinValue;
        private Vector2 searchStartPosition = Vector2.zero;
        
        /// <summary>
        /// Reasons sent with the start and end analytics events, set by callers before a search
        /// starts or stops.
        /// </summary>
        private string startCondition = string.Empty;
        private string stopCondition = string.Empty;
        public static readonly string ANALYTIC_START_FROM_QUEST = "quest";
        public static readonly string ANALYTIC_START_FROM_BUTTON = "user";
        public static readonly string ANALYTIC_STOP_FROM_BUTTON = "user";
        public static readonly string ANALYTIC_STOP_FROM_SELECT = "select";
        public static readonly string ANALYTIC_STOP_FROM_TRANSITION = "transition";
        
        /// <summary>
        /// Candidates for the current pass; cleared at the start of each pass and on stop, so it
        /// holds only the latest batch plus the current selection that SelectNode adds back.
        /// </summary>
        private List<LeveledMapNode> potentialNodesInAoI = new List<LeveledMapNode>();
        private MapSelectionModel mapSelectionModel;

        public static NodeFinderService Current
        {
            get
            {
                return ServiceProvider.Current.GetService<NodeFinderService>();
            }
        }

        private MapSearchCache MapCache { get; set; }
        private CombatMapModel MapModel { get; set; }
        private Turbine.Logging.ILogger Log { get; set; }

        /// <summary>
        /// Kept in PlayerPrefs with a default of 1, so the range survives restarts;
        /// StartSearchForNode writes it too, so a quest or resource search changes the range the
        /// next button search uses.
        /// </summary>
        public int TargetMinNodeLevel
        {
            get
            {
                return PlayerPrefs.GetInt("NodeFinderMinNodeLevel", 1);
            }
            private set
            {
                PlayerPrefs.SetInt("NodeFinderMinNodeLevel", value);
            }
        }

        public int TargetMaxNodeLevel
        {
            get
            {
                return PlayerPrefs.GetInt("NodeFinderMaxNodeLevel", 1);
            }
            private set
            {
                PlayerPrefs.SetInt("NodeFinderMaxNodeLevel", value);
            }
        }

        /// <summary>
        /// Treats the range as one level: reading returns the minimum, writing clamps to
        /// MinNodeLevel..MaxNodeLevel and sets both ends, e.g. 45 becomes 30 to 30 and 0 becomes 1
        /// to 1.
        /// </summary>
        public int TargetNodeLevel
        {
            get
            {
                return this.TargetMinNodeLevel;
            }
            set
            {
                RaisePropertyChanging("TargetNodeLevel");
                this.TargetMinNodeLevel = Mathf.Clamp(value, this.MinNodeLevel, this.MaxNodeLevel);
                this.TargetMaxNodeLevel = this.TargetMinNodeLevel;
                RaisePropertyChanged("TargetNodeLevel");
            }
        }

        public int MaxNodeLevel
        {
            get
            {
                return 30;
            }
        }

        public int MinNodeLevel
        {
            get
            {
                return 1;
            }
        }

        public ICommand BeginSearchCommand
        {
            get
            {
                if (beginSearchCommand == null)
                {
                    // The button command searches monster camps over the stored level range and
                    // ignores its argument.
                    beginSearchCommand = new RelayCommand(arg => StartSearchForMonsterCamp());
                }
                return beginSearchCommand;
            }
        }

        public ICommand SelectNodeOnMapCommand
        {
            get
            {
                if (selectNodeOnMapCommand == null)
                {
                    // Moves the map selection to the highlighted node's position; it can run only
                    // while a node is selected, which is when SelectedLocation has a value.
                    selectNodeOnMapCommand = new RelayCommand(arg => mapSelectionModel.CurrentSelection.SetSelectedMapCoord(SelectedLocation.Value.Position),
                    arg => SelectedNode != null);
                }
                return selectNodeOnMapCommand;
            }
        }


        public MapLayerType TargetMapLayerType
        {
            get { return targetMapLayerType; }
        }
        
        private LeveledMapNode selectedNode;
        /// <summary>
        /// On a real change, a non-null node sets SelectedLocation from its extents, shows the
        /// highlight and sends the found event; null clears the location and hides the highlight.
        /// Assigning the node already selected does nothing, so no duplicate found event is sent.
        /// </summary>
        public LeveledMapNode SelectedNode
        {
            get
            {
                return selectedNode;
            }
            private set
            {
                if (SetProperty(ref selectedNode, value))
                {
                    if (value != null)
                    {
                        SelectedLocation = selectedNode.Extents;
                        NodeFinderHighlighter.Highlight(selectedNode.Extents);
                        NodeFoundAnalytics();
                    }
                    else
                    {
                        SelectedLocation = null;
                        NodeFinderHighlighter.Hide();
                    }
                }
            }
        }

        private MapRect? selectedLocation;
        public MapRect? SelectedLocation
        {
            get
            {
                return selectedLocation;
            }
            private set
            {
                SetProperty(ref selectedLocation, value);
            }
        }

        private bool isSearching;
        public bool IsSearching
        {
            get
            {
                return isSearching;
            }
            private set
            {
                SetProperty(ref isSearching, value);
            }
        }

        public bool LockFirstSelection
        {
            get
            {
                return lockFirstSelection;
            }
            set
            {
                SetProperty(ref lockFirstSelection, value);
            }
        }

        /// <summary>
        /// Only stores the map cache, map model, selection model and a logger; nothing is
        /// subscribed until Initialize or a search start.
        /// </summary>
        public NodeFinderService(MapSearchCache mapSearchCache,
                                CombatMapModel combatMapModel,
                                MapSelectionModel mapSelectionModel,
                                ILogManager logManager)
        {
            MapCache = mapSearchCache;
            MapModel = combatMapModel;
            this.mapSelectionModel = mapSelectionModel;
            Log = logManager.GetLogger<NodeFinderService>();
        }

        public void Initialize()
        {
            GameModeManager.Current.GameModeTransitionComplete += GameModeTransitionComplete;
        }

        private void GameModeTransitionComplete(object sender, GameModeTransitionEventArgs e)
        {
            // Leaving the combat map during a search ends it with the transition reason; other
            // transitions leave it alone.
            if (e.GameMode != eGameMode.CombatMap && IsSearching)
            {
                stopCondition = ANALYTIC_STOP_FROM_TRANSITION;
                StopSearch();
            }
        }

        /// <summary>
        /// Accepting a QuestEntry doesn't insure the user will be on a quest for monster camps.
        /// Most likely will want to follow this call by starting the search in the quest model.
        /// </summary>
        public void StartSearchForQuestEntry(QuestModelEntry questEntry)
        {
            this.startCondition = NodeFinderService.ANALYTIC_START_FROM_QUEST;
            
            // Quest-started searches need the ripcord enabled for the current environment;
            // otherwise the call returns here.
            if (!RipcordModel.Current.IsRipcordEnabledForCurrentEnvironment(NodeFinderRipcordID))
            {
                return;
            }

            // Handles only solo PvE kill stats, taking the level from the last dot-separated part:
            // "kills.pve.solo.12" starts a camp search for levels 12 to 12. A non-numeric tail
            // makes int.Parse throw, and the error is logged. A guard failure from a search
            // already running is logged the same way.
            if (questEntry.QuestData.StatName.StartsWith("kills.pve.solo."))
            {
                try
                {
                    string[] statNameComponents = questEntry.QuestData.StatName.Split(new char[] { '.' });
                    int monsterLevel = int.Parse(statNameComponents[statNameComponents.Length - 1]);
                    StartSearchForMonsterCamp(monsterLevel);
                }
                catch (Exception e)
                {
                    Log.Error("Failed to parse monster quest stat. {0}", e);
                }
            }
        }

        private void StartSearchForMonsterCamp(int level)
        {
            // Monster camp searches use no type filter.
            StartSearchForNode(MapLayerType.MonsterCamps, level, level, DataID.Invalid);
        }

        /// <summary>
        /// Caller is expected to check if the player has already
        /// found a camp before calling this. There's otherwise
        /// nothing preventing multiple camps from being highlighted.
        /// </summary>
        public void StartSearchForMonsterCamp()
        {
            this.startCondition = NodeFinderService.ANALYTIC_START_FROM_BUTTON;
            // Uses the persisted range, which is whatever the last search or TargetNodeLevel
            // stored.
            StartSearchForNode(MapLayerType.MonsterCamps, TargetMinNodeLevel, TargetMaxNodeLevel, DataID.Invalid);
        }

        public void StartSearchForResourceNode(DataID nodeDef, int level)
        {
            StartSearchForNode(MapLayerType.ResourceNodes, level, level, nodeDef);
        }

        private void StartSearchForNode(MapLayerType mapLayerType, int minNodeLevel, int maxNodeLevel, DataID nodeType)
        {
            // Starting while a search runs fails this guard, so callers must stop the current
            // search first.
            Turbine.Guard.State.IsFalse(IsSearching, "Cannot begin searching. Stop current search before starting another.");

            this.IsSearching = true;

            this.targetMapLayerType = mapLayerType;
            // The layer is cast to MapNodeLayer because subscribing and every pass use it as one.
            this.targetMapLayer = MapModel.LayeredMap.GetLayer(targetMapLayerType) as MapNodeLayer;

            // Writing the range here also stores it in PlayerPrefs.
            this.TargetMinNodeLevel = minNodeLevel;
            this.TargetMaxNodeLevel = maxNodeLevel;
            this.targetNodeDef = nodeType;
            this.searchedNodeCount = 0;

            // Analytics start before the first pass, so a node found immediately reports under this
            // search's id and start time. Subscribing precedes the first pass so later map updates
            // refine the result.
            StartSearchAnalytics();
            // Subscriptions come before the first pass so later map changes keep refining the
            // result.
            SubscribeToMapLayerUpdates();
            SearchCurrentLayerNodes();

            this.OnSearchStarted.Invoke();
        }

        public void StopSearch(string condition)
        {
            stopCondition = condition;
            StopSearch();
        }

        private void StopSearch()
        {
            // The end event is sent only if a search was running; the rest of the cleanup runs in
            // either case.
            if (IsSearching == true)
            {
                StopSearchAnalytics();
            }

            this.IsSearching = false;

            this.potentialNodesInAoI.Clear();
            // Clearing the selection through the setter also hides the highlight.
            this.SelectedNode = null;
            this.searchedNodeCount = 0;

            UnsubscribeToMapLayerUpdates();

            this.OnSearchStopped.Invoke();
        }

        private void SubscribeToMapLayerUpdates()
        {
            this.targetMapLayer.Updated += SelectedMapLayer_Updated;
            this.MapModel.PropertyChanged += MapModel_PropertyChanged;
            this.mapSelectionModel.RegisterForSelectionChangedDelegate(MapSelectionChanged);
        }

        private void MapModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Runs a full pass whenever the area of interest changes, so panning the map brings
            // new candidates in.
            if (e.PropertyName.Equals("AreaOfInterest") == true)
            {
                SearchCurrentLayerNodes();
            }
        }

        private void MapSelectionChanged()
        {
            IMapObject mapObject = mapSelectionModel.CurrentSelection.SelectedMapNode;
            // Selecting the highlighted node itself ends the search with the select reason;
            // selecting anything else leaves it running.
            if (mapObject != null && mapObject == Current.SelectedNode)
            {
                stopCondition = ANALYTIC_STOP_FROM_SELECT;
                StopSearch();
            }
        }

        private void UnsubscribeToMapLayerUpdates()
        {
            this.targetMapLayer.Updated -= SelectedMapLayer_Updated;
            this.MapModel.PropertyChanged -= MapModel_PropertyChanged;
            mapSelectionModel.UnregisterForSelectionChangedDelegate(MapSelectionChanged);
        }

        private bool InLevelRange(int level)
        {
            // Inclusive at both ends: with min 5 and max 5 only level 5 qualifies.
            return level >= this.TargetMinNodeLevel && level <= this.TargetMaxNodeLevel;
        }

        private void SearchCurrentLayerNodes()
        {
            // A full pass considers only objects already loaded inside the area of interest.
            this.potentialNodesInAoI.Clear();
            AddPotentialNodes(targetMapLayer.GetLoadedObjectsInArea(MapModel.AreaOfInterest));
            SelectNode();
            OnUpdate.Invoke();
        }

        private void SelectedMapLayer_Updated(object sender, MapObjectsUpdatedEventArgs e)
        {
            // An update pass considers only this event's updated and added objects, not the whole
            // layer.
            this.potentialNodesInAoI.Clear();

            AddPotentialNodes(e.Updated);
            AddPotentialNodes(e.Added);

            // A selection inside the area of interest is dropped if it was removed from the layer
            // or, for camps, is missing from the map cache, so SelectNode below can pick a
            // replacement. A selection outside the area of interest is kept.
            if (this.SelectedNode != null)
            {
                if (MapModel.AreaOfInterest.Contains(this.SelectedNode.Extents) == true)
                {
                    if (e.Removed.Contains(this.SelectedNode))
                    {
                        this.SelectedNode = null;
                        
                    }
                    else if (this.targetMapLayerType == MapLayerType.MonsterCamps)
                    {
                        MonsterCampNode camp;

                        if (this.MapCache.TryGetMonsterCamp(this.SelectedNode.InstanceID, out camp) == false)
                        {
                            this.SelectedNode = null;
                        }
                    }
                }
            }
            
            SelectNode();
            OnUpdate.Invoke();
        }

        private void SelectNode()
        {
            // With the lock on, a pass never replaces an existing selection; it chooses only when
            // nothing is selected.
            if (this.SelectedNode != null && LockFirstSelection == true)
            {
                // Don't keep looking for a better position to highlight. Lock in on the first node found
                // and stay there for cycling between camps.
                return;
            }
            
            // Include the current node in the candidates for closest position.
            if(this.SelectedNode != null)
            {
                // Adding the current node back lets it compete, so it stays selected unless a
                // candidate is nearer home.
                this.potentialNodesInAoI.Add(SelectedNode);
            }

            this.potentialNodesInAoI.Sort(NodeDisatanceSort);
            
            // With no candidates the selection stays as it was, which may be null.
            if (this.potentialNodesInAoI.Count > 0)
            {
                this.SelectedNode = this.potentialNodesInAoI[0];
            }
        }

        /// <summary>
        /// Orders by squared distance from the centre of the player's home: a node 3 units away (9)
        /// sorts before one 5 units away (25). Squares keep the same order as real distances
        /// without a square root.
        /// </summary>
        private int NodeDisatanceSort(LeveledMapNode nodeA, LeveledMapNode nodeB)
        {
            MapCoord homeCenter = PlayerModel.Current.MapHome.location.Center;
            MapRect extentsA = nodeA.Extents;
            float squaredDistanceA = GameShared.Map.MapCoordUtils.GetDistSquared(extentsA.Center, homeCenter);
            return squaredDistanceA.CompareTo(MapCoordUtils.GetDistSquared(nodeB.Extents.Center, homeCenter));
        }

        private void AddPotentialNodes(IEnumerable<IMapObject> nodes)
        {
            foreach (IMapObject mapObject in nodes)
            {
                // Counted before filtering, so every examined object is included.
                ++searchedNodeCount;
                
                LeveledMapNode levelNode = mapObject as LeveledMapNode;

                // Skips objects that aren't leveled nodes and levels outside the range.
                if (levelNode == null
                        || InLevelRange(levelNode.Level) == false)
                {
                    continue;
                }

                // The type filter applies only when a valid node definition was given, as in
                // resource searches.
                if (targetNodeDef.IsValid() == true
                        && levelNode.TypeID != targetNodeDef)
                {
                    continue;
                }

                this.potentialNodesInAoI.Add(levelNode);
            }
        }

        private void StartSearchAnalytics()
        {
            // Stores the start position and time so found events can report elapsed time and
            // distance moved since the start.
            searchGuid = Guid.NewGuid();
            searchStartPosition = MapModel.AreaOfInterest.Center.ToVector2();
            searchStartTime = DateTimeService.Current.UtcNow;
            // Measured from the area-of-interest centre to the centre of the player's home.
            float distFromHome = (MapModel.AreaOfInterest.Center.ToVector2() - PlayerModel.Current.MapHome.location.Center.ToVector2()).magnitude;

            // Without a node definition the event reports the type as "monster_camp".
            string nodeType = targetNodeDef.IsValid() == true ? targetNodeDef.Name : "monster_camp";

            AnalyticEventUtils.SendNodeFinderStart(searchGuid, startCondition, distFromHome, nodeType, TargetMinNodeLevel, TargetMaxNodeLevel);
        }

        private void NodeFoundAnalytics()
        {
            // Elapsed time and distance are measured from the values StartSearchAnalytics stored
            // for this search.
            TimeSpan elapsedTime = DateTimeService.Current.UtcNow - searchStartTime;
            float distFromSearchStart = (MapModel.AreaOfInterest.Center.ToVector2() - searchStartPosition).magnitude;
            AnalyticEventUtils.SendNodeFinderFoundNode(searchGuid, SelectedNode.Level, elapsedTime, distFromSearchStart);
        }

        private void StopSearchAnalytics()
        {
            TimeSpan elapsedTime = DateTimeService.Current.UtcNow - searchStartTime;
            AnalyticEventUtils.SendNodeFinderEnd(searchGuid, stopCondition, elapsedTime);
        }
    }
}
