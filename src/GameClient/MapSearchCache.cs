/*
 * Keeps a client-side cache of map nodes for the area the player is viewing, split by node kind
 * and keyed by instance id, and raises Updated after each applied search. Initialize subscribes to
 * node-change feed events and queries the server's grid size; every search waits on that query,
 * snaps the requested area to the grid and sends it to the map service. Feed events, resyncs and a
 * 15 to 19 second poll mark the cache dirty. A dirty cache is searched at once, after a
 * half-second grace period, or on the next entry to combat map mode. Responses older than the
 * latest request are dropped; newer ones are diffed into the dictionaries and reported through one
 * reused event-args object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using GameShared.Map;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using Turbine;
using Turbine.Logging;
using Turbine.Mgp.Accounts;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Turbine.Unity;
using Turbine.Diagnostics;

namespace GameClient
{
  public class MapSearchCache : IResyncable, IInitializeService
  {
    /// <summary>
    /// Minimum gap between dirty-driven searches; a change that comes sooner after the last request
    /// waits out the rest of this period.
    /// </summary>
    static readonly TimeSpan GracePeriod = TimeSpan.FromSeconds(0.5);
    static readonly float SecondsBetweenPolling = 15f;
    
    /// <summary>
    /// Fallback cell size and maximum search size, used when the grid query fails or returns a
    /// non-positive axis.
    /// </summary>
    static readonly MapCoord DEFAULT_CLIENT_GRID_SIZE = new MapCoord(15f, 20f);
    static readonly MapCoord DEFAULT_CLIENT_GRID_MAX = new MapCoord(60f, 80f);

    public MapSearchCache(ILogManager logManager, PlayerModel playerModel, MapServiceClient.IMapService mapService, MapObjectMetadataCache mapObjectMetadataCache, IAccountService accountService, IUnityTaskScheduler taskScheduler, IMapProfiler mapProfiler = null)
    {
      Log = logManager.GetLogger<MapSearchCache>();

      PlayerModel = playerModel;
      MapService = mapService;
      this.mapObjectMetadataCache = mapObjectMetadataCache;
      AccountService = accountService;
      Scheduler = taskScheduler;

      profiler = mapProfiler;

      // The region ids are static, so only the first instance creates them and later instances
      // reuse them.
      if(searchRegion == null)
      {
        searchRegion = profiler.CreateIDIfProfiling<MapSearchCache>("Map.Search.UpdateCacheDeferred");
      }
      if(updateInternalCachesRegion == null)
      {
        updateInternalCachesRegion = profiler.CreateIDIfProfiling<MapSearchCache>("Map.Search.UpdateInternalCaches");
      }
    }

    public Turbine.Threading.Deferrable.IPromise InitialLoadPromise
    {
      get
      { 
        return initialLoadPromise;
      }
    }

    public void Initialize()
    {
      RoninFeedService.Current.AddListener<MapServiceSubscriber, NodeChanged>(MapServiceSubscriber.NodeCategory, MapFeed_NodeChanged);

      PlayerNodeCache = new Dictionary<long, PlayerKeepNode>();
      PlayerCampCache = new Dictionary<long, PlayerCampNode>();
      MonsterCampCache = new Dictionary<long, MonsterCampNode>();
      SeatOfPowerCache = new Dictionary<long, SeatOfPowerNode>();
      ResourceNodeCache = new Dictionary<long, ResourceNode>();
      UnknownNodeCache = new Dictionary<long, UnknownNode>();
      
      // Every later UpdateCacheDeferred chains on this promise, so no search runs before the grid
      // increments are set.
      initialLoadPromise = QueryGridSize();
      // MarkCacheDirty only sets the flag outside the combat map, so this handler is what
      // refreshes a dirty cache when the player returns.
      GameModeManager.Current.GameModeTransitionComplete += OnGameModeChanged;
    }

    public event EventHandler<MapSearchCacheUpdatedEventArgs> Updated;
        
    protected ILogger Log
    {
      get; private set;
    }

    protected MapServiceClient.IMapService MapService
    {
      get; private set;
    }

    protected IAccountService AccountService
    {
      get; private set;
    }

    protected IUnityTaskScheduler Scheduler
    {
      get; private set;
    }

    protected PlayerModel PlayerModel
    {
      get; private set;
    }

    protected MapCoord MinSizeIncrement
    {
      get; private set;
    }

    protected MapCoord MaxSize
    {
      get; private set;
    }

    /// <summary>
    /// Set through the Dependency attribute rather than the constructor; the dirty-refresh paths
    /// read its AreaOfInterest as the area to search.
    /// </summary>
    [Turbine.DependencyInjection.Dependency]
    public CombatMapModel MapModel
    {
      get; private set;
    }    

    protected IDictionary<long, PlayerKeepNode> PlayerNodeCache
    {
      get; private set;
    }

    protected IDictionary<long, PlayerCampNode> PlayerCampCache
    {
      get; private set;
    }

    protected IDictionary<long, MonsterCampNode> MonsterCampCache
    {
      get; private set;
    }

    protected IDictionary<long, SeatOfPowerNode> SeatOfPowerCache
    {
      get; private set;
    }

    protected IDictionary<long, ResourceNode> ResourceNodeCache
    {
      get; private set;
    }

    protected IDictionary<long, UnknownNode> UnknownNodeCache
    {
      get; private set;
    }

    public bool TryGetPlayerKeep(long nodeID, out PlayerKeepNode playerKeep)
    {
      return PlayerNodeCache.TryGetValue(nodeID, out playerKeep);
    }

    public bool TryGetPlayerCamp(long nodeID, out PlayerCampNode playerCamp)
    {
      return PlayerCampCache.TryGetValue(nodeID, out playerCamp);
    }

    public bool TryGetMonsterCamp(long nodeID, out MonsterCampNode monsterCamp)
    {
      return MonsterCampCache.TryGetValue(nodeID, out monsterCamp);
    }

    public bool TryGetSeatOfPower(long nodeID, out SeatOfPowerNode seatOfPower)
    {
      return SeatOfPowerCache.TryGetValue(nodeID, out seatOfPower);
    }

    public bool TryGetResourceNode(long nodeID, out ResourceNode resourceNode)
    {
      return ResourceNodeCache.TryGetValue(nodeID, out resourceNode);
    }

    public bool TryGetUnknownNode(long nodeID, out UnknownNode unknownNode)
    {
      return UnknownNodeCache.TryGetValue(nodeID, out unknownNode);
    }
    
    public IEnumerable<SeatOfPowerNode> GetLoadedSeatsOfPower()
    {
      return SeatOfPowerCache.Values;
    }

    protected virtual void OnCacheUpdated()
    {
      if(Updated != null)
      {
        // Handlers receive the shared updatedArgs instance while UpdateInternalCaches holds its
        // lock on it; the next applied response clears and refills it.
        Updated(this, updatedArgs);
      }
    }

    IPromise QueryGridSize()
    {
      return MapService.GetClientGridSizeDeferred()
        .Then(Scheduler, (MapServiceClient.ClientGridSizeResponse clientGridSizeResponse) =>
        {
          SetClientGridIncrements(clientGridSizeResponse.Size, clientGridSizeResponse.Max);
        })
        .Catch((Exception ex) =>
        {
          HandleInitialLoadException(ex);
          // Defaults are applied and the error is handled here, so searches chained on it can
          // still run.
        });
    }

    void HandleInitialLoadException(Exception ex)
    {
      Log.Error("Exception while loading MapSearchCache: {0}", ex);

      SetClientGridIncrements(DEFAULT_CLIENT_GRID_SIZE, DEFAULT_CLIENT_GRID_MAX);
    }

    void SetClientGridIncrements(MapCoord size, MapCoord max)
    {
      MinSizeIncrement = size;
      // Each axis must be positive, because ExpandSearchArea divides by these increments.
      if(MinSizeIncrement.x <= 0 || MinSizeIncrement.y <= 0)
      {
        Log.Warn("Received invalid client size {0}; defaulting to {1}", MinSizeIncrement, DEFAULT_CLIENT_GRID_SIZE);
        MinSizeIncrement = DEFAULT_CLIENT_GRID_SIZE;
      }

      MaxSize = max;
      if(MaxSize.x <= 0 || MaxSize.y <= 0)
      {
        Log.Warn("Received invalid client max {0}; defaulting to {1}", MaxSize, DEFAULT_CLIENT_GRID_MAX);
        MaxSize = DEFAULT_CLIENT_GRID_MAX;
      }
    }

    void OnGameModeChanged(object sender, EventArgs args)
    {
      if(cacheDirty && GameModeManager.Current.CurrentMode == eGameMode.CombatMap)
      {
        UpdateCacheDeferred(MapModel.AreaOfInterest);
      }
    }

    public IPromise UpdateCacheIfNeeded(MapRect searchArea)
    {
      // A cached (30,40,30,20) covers a request of (35,45,10,10), so nothing is fetched.
      // cachedArea is reset while a search is pending, so this check only passes once a response
      // has been applied.
      if(cachedArea.Contains(searchArea, float.Epsilon))
      {
        // space is within cache, no new search needed
        return Promise.Success;
      }

      lock(requestLock)
      {
        // A pending search whose expanded area already covers this request is shared instead of
        // starting another one.
        if(updatePromise.IsPending
            && lastSearchArea.Contains(searchArea, float.Epsilon))
        {
          return updatePromise;
        }

        return UpdateCacheDeferred(searchArea);
      }
    }

    void MapFeed_NodeChanged(object sender, NodeChanged data)
    {
      // Only the first event of a burst schedules work; later events return here until a search
      // clears the flag.
      if(cacheDirty)
      {
        return;
      }

      MarkCacheDirty();
    }

    void MarkCacheDirty()
    {
      if(GameModeManager.Current.CurrentMode != eGameMode.CombatMap)
      {
        cacheDirty = true;
        return;
      }

      DateTime now = GameShared.DateTimeService.Current.UtcNow;
      // lastRequestTime starts at DateTime.MinValue, so the first change always searches at once.
      if((now - lastRequestTime) > GracePeriod)
      {
        UpdateCacheDeferred(MapModel.AreaOfInterest);
      }
      else
      {
        // The rest of the grace period: if the last request was 0.2 s ago, the wait is 0.5 - 0.2 =
        // 0.3 s.
        float waitTime = (float) (GracePeriod.TotalSeconds - (now - lastRequestTime).TotalSeconds);
        cacheDirty = true;
        Scheduler.StartCoroutine(WaitThenUpdateCache(waitTime));
      }
    }

    IEnumerable WaitThenUpdateCache(float waitTime)
    {
      yield return new WaitForSeconds(waitTime);
      // Checked again because a search started during the wait clears cacheDirty, which makes this
      // one unneeded.
      if(cacheDirty)
      {
        UpdateCacheDeferred(MapModel.AreaOfInterest);
      }
    }

    void RestartPolling()
    {
      MonoBehaviour host = MonoBehaviourHost.Instance;

      // Stopping the old routine first keeps at most one poll coroutine running for this cache.
      if(pollRoutine != null)
      {
        host.StopCoroutine(pollRoutine);
      }

      if(GameModeManager.Current.CurrentMode != eGameMode.CombatMap)
      {
        pollRoutine = null;
        return;
      }

      pollRoutine = host.StartCoroutine(PollingRoutine());
    }

    IEnumerator PollingRoutine()
    {
      // apply small fuzzing to time to randomize it a bit
      float fuzzTime = UnityEngine.Random.Range(0, 5);

      // Random.Range with int arguments returns a whole number from 0 to 4, so each poll waits 15
      // to 19 seconds.
      yield return new WaitForSeconds(SecondsBetweenPolling + fuzzTime);
      // Cleared so that RestartPolling, which runs after the search that MarkCacheDirty may start,
      // does not treat this finished routine as running.
      pollRoutine = null;

      // we wouldn't be polling unless we already loaded, so cache is already valid; just mark it as needing a refresh
      MarkCacheDirty();
    }

    IPromise UpdateCacheDeferred(MapRect searchArea)
    {
      // Set only when the request is actually sent, after initialLoadPromise resolves.
      // UpdateInternalCaches compares it with lastRequestTime when the response arrives.
      DateTime requestTime = DateTime.MinValue;
      // The profiler region spans the whole chain and is disposed in Always, whether the search
      // succeeds or fails.
      IDisposable profilerRegion = profiler.CaptureIfProfiling(searchRegion);

      updatePromise = initialLoadPromise.Then(() =>
                      {
                        MapRect expandedSearchArea = ExpandSearchArea(searchArea);

                        // clear our cached area and last search; we don't want to return
                        // this search if another search is called while we're waiting
                        cachedArea = default(MapRect);
                        lastSearchArea = expandedSearchArea;
                        // Clearing the flag here means that feed events arriving before this point
                        // are covered by this search.
                        cacheDirty = false;

                        // remember the time we made the request in case we get two out of order responses
                        lastRequestTime = requestTime = GameShared.DateTimeService.Current.UtcNow;

                        return expandedSearchArea;
                      })
                      .ThenWaitFor((MapRect expandedSearchArea) =>
                      {
        // The response is applied through Scheduler. Polling restarts after every response,
        // including a stale one that UpdateInternalCaches drops.
        return MapService.SearchMapDeferred(PlayerModel.MapId, expandedSearchArea)
        .Then(Scheduler, (MapServiceClient.SearchMapResponse searchResponse) =>
        {
          using(profiler.CaptureIfProfiling(updateInternalCachesRegion))
          {
            UpdateInternalCaches(searchResponse, requestTime, expandedSearchArea);
          }

          RestartPolling();
        });
      })
      .Catch(exception =>
      {
        Log.Error("Error updating cache: {0}", exception);
        // Rethrown after logging so that callers awaiting the returned promise still see the
        // failure.
        throw exception;
      })
      .Always(ex =>
      {
        profilerRegion.Dispose();
      });

      return updatePromise;
    }

    public MapRect ExpandSearchArea(MapRect searchArea)
    {
      MapRect result;

      result = new MapRect();
      
      // The origin snaps down to a grid line: with 15x20 increments, X 37 becomes (int)(37/15)*15
      // = 30 and Y 45 becomes 40.
      result.X = (int)(searchArea.X / MinSizeIncrement.x) * MinSizeIncrement.x;
      result.Y = (int)(searchArea.Y / MinSizeIncrement.y) * MinSizeIncrement.y;

      // Distance from the snapped origin to the far edge; MaxX 47 and MaxY 55 give w 17 and h 15.
      int w = (int)(searchArea.MaxX - result.X);
      int h = (int)(searchArea.MaxY - result.Y);

      // Rounds up to whole cells plus one: w 17 gives (1+1)*15 = 30 and h 15 gives (0+1)*20 = 20.
      // An exact multiple such as w 30 still gains a cell and gives 45.
      result.Width = ((int)(w / MinSizeIncrement.x) + 1) * MinSizeIncrement.x;
      result.Height = ((int)(h / MinSizeIncrement.y) + 1) * MinSizeIncrement.y;

      // Clamping keeps the snapped origin and trims the far side; a width of 75 with a max of 60
      // becomes 60.
      if(result.Width > MaxSize.x)
      {
        Log.Warn("Search area width {0} is larger than max {1}; clamping", result.Width, MaxSize.x);
        result.Width = MaxSize.x;
      }

      if(result.Height > MaxSize.y)
      {
        Log.Warn("Search area height {0} is larger than max {1}; clamping", result.Height, MaxSize.y);
        result.Height = MaxSize.y;
      }
      
      return result;
    }

    void UpdateInternalCaches(MapServiceClient.SearchMapResponse searchResponse, DateTime requestTime, MapRect searchArea)
    {
      // A newer request has started since this one was sent. If request A (t=1) is answered after
      // request B (t=2) went out, A's data is dropped and B's response is applied instead.
      if(requestTime < lastRequestTime)
      {
        Log.Trace("Got a response from an old request, discarding...");
        return;
      }

      lock(updatedArgs)
      {
        updatedArgs.Clear();

        UpdateMetadataCache(searchResponse.metadata);
        UpdateInternalCache(PlayerNodeCache, searchResponse.PlayerNodes, MapLayerType.Keep);
        UpdateInternalCache(PlayerCampCache, searchResponse.PlayerCamps, MapLayerType.PlayerCamp);
        UpdateInternalCache(MonsterCampCache, searchResponse.MonsterCamps, MapLayerType.MonsterCamp);
        UpdateInternalCache(SeatOfPowerCache, searchResponse.SeatsOfPower, MapLayerType.SeatOfPower);
        UpdateInternalCache(ResourceNodeCache, searchResponse.ResourceNodes, MapLayerType.Resource);
        UpdateInternalCache(UnknownNodeCache, searchResponse.UnknownNodes, MapLayerType.Unknown);
        
        // Set only after every dictionary is updated, so UpdateCacheIfNeeded treats the area as
        // covered only once its data is in place.
        cachedArea = searchArea;
        OnCacheUpdated();
      }
    }
    
    void UpdateMetadataCache(MetadataSet mapMetadata)
    {
      mapObjectMetadataCache.ReplaceCachedData(mapMetadata);
    }

    void UpdateInternalCache<T>(IDictionary<long, T> cache, IList<T> nodes, MapLayerType layerType) where T : IMapNode
    {
      // updateIDs is shared across calls and holds only this layer's ids from the current
      // response.
      updateIDs.Clear();
      for(int i = 0; i < nodes.Count; ++i)
      {
        T node = nodes[i];
        updateIDs.Add(node.InstanceID);

        T cachedNode;
        if(!cache.TryGetValue(node.InstanceID, out cachedNode))
        {
          // A new id stores the response object itself. A known id keeps its cached object and
          // changes it in place, unless the type id changed, in which case the object is replaced.
          cache.Add(node.InstanceID, node);
          updatedArgs.MarkNodeAdded(layerType, node);
        }
        else if(node.TypeID != cachedNode.TypeID)
        {
          Log.Warn("Node {0} definition changed from {1} to {2}!?", node.InstanceID, cachedNode.TypeID, node.TypeID);
          cache[node.InstanceID] = node;
          updatedArgs.MarkNodeUpdated(layerType, node);
        }
        else
        {
          if(UpdateCachedNode(cachedNode, node))
          {
            updatedArgs.MarkNodeUpdated(layerType, node);
          }
        }
      }

      // Ids that are cached but absent from the response are removed; ToList copies them first
      // because the dictionary cannot change while its keys are being enumerated. With cache
      // {1,2,3} and response {2,4}, 4 is added, 2 is compared, and 1 and 3 are removed.
      List<long> removedNodes = cache.Keys.Except(updateIDs).ToList();
      foreach(long removedNodeID in removedNodes)
      {
        T node = cache[removedNodeID];
        cache.Remove(removedNodeID);
        updatedArgs.MarkNodeRemoved(layerType, node);
      }
    }

    /// <summary>
    /// Copies differing fields from the fresh node into the cached one and returns whether anything
    /// changed; each optional interface is handled only when both nodes implement it.
    /// </summary>
    bool UpdateCachedNode(IMapNode cachedNode, IMapNode node)
    {
      bool madeChange = false;

      if(node.Extents != cachedNode.Extents)
      {
        Log.Warn("Node {0} extents changed from {1} to {2}!?", node.InstanceID, cachedNode.Extents, node.Extents);
        cachedNode.Extents = node.Extents;
        madeChange = true;
      }

      if(node is ILeveledMapNode && cachedNode is ILeveledMapNode)
      {
        ILeveledMapNode leveledNode = (ILeveledMapNode) node;
        ILeveledMapNode cachedLeveledNode = (ILeveledMapNode) cachedNode;

        if(leveledNode.Level != cachedLeveledNode.Level)
        {
          cachedLeveledNode.Level = leveledNode.Level;
          madeChange = true;
        }
      }

      if(node is IOwnedMapNode && cachedNode is IOwnedMapNode)
      {
        IOwnedMapNode ownedNode = (IOwnedMapNode) node;
        IOwnedMapNode cachedOwnedNode = (IOwnedMapNode) cachedNode;
        
        if(ownedNode.Owner != cachedOwnedNode.Owner)
        {
          cachedOwnedNode.Owner = ownedNode.Owner;
          madeChange = true;
        }
      }

      if(node is IQuantifiedMapNode && cachedNode is IQuantifiedMapNode)
      {
        IQuantifiedMapNode quantifiedNode = (IQuantifiedMapNode) node;
        IQuantifiedMapNode cachedQuantifiedNode = (IQuantifiedMapNode) cachedNode;

        // Only a change in quantity or rate triggers the copy, which then also brings over the
        // update time and rate window; a change in those fields alone is not copied.
        if(quantifiedNode.Quantity != cachedQuantifiedNode.Quantity
           || quantifiedNode.ChangeRatePerSecond != cachedQuantifiedNode.ChangeRatePerSecond)
        {
          cachedQuantifiedNode.Quantity = quantifiedNode.Quantity;
          cachedQuantifiedNode.QuantityUpdatedTime = quantifiedNode.QuantityUpdatedTime;
          cachedQuantifiedNode.ChangeRatePerSecond = quantifiedNode.ChangeRatePerSecond;
          cachedQuantifiedNode.ChangeRateStart = quantifiedNode.ChangeRateStart;
          cachedQuantifiedNode.ChangeRateEnd = quantifiedNode.ChangeRateEnd;
          madeChange = true;
        }
      }

      return madeChange;
    }

    #region IResyncable Members

    public ResyncImportanceType ResyncImportance
    {
      get
      {
        return ResyncImportanceType.NonCritical;
      }
    }

    public IPromise Resync(ResyncReason reason)
    {
      // Returns success immediately without waiting for any search that MarkCacheDirty starts.
      MarkCacheDirty();
      return Promise.FromSuccess();
    }

    #endregion
    
    IPromise initialLoadPromise;
    DateTime lastRequestTime = DateTime.MinValue;
    object requestLock = new object();
    Coroutine pollRoutine;

		/// <summary>
		/// Starts completed, so UpdateCacheIfNeeded finds nothing pending before the first search.
		/// </summary>
		IPromise updatePromise = Promise.Success;
    HashSet<long> updateIDs = new HashSet<long>();
    /// <summary>
    /// cachedArea is the expanded area whose data is loaded, and it stays at its default while a
    /// search is pending; lastSearchArea is the expanded area of the latest search sent.
    /// </summary>
    MapRect cachedArea;
    MapRect lastSearchArea;

    bool cacheDirty;

    IMapProfiler profiler;

    static ProfileRegionId searchRegion;
    static ProfileRegionId updateInternalCachesRegion;

    MapObjectMetadataCache mapObjectMetadataCache;

    MapSearchCacheUpdatedEventArgs updatedArgs = new MapSearchCacheUpdatedEventArgs();
  }
}
