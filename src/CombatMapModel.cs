/*
 * Holds the client's layered combat map and forwards the visible area of interest to two feed
 * subscriptions. Setting AreaOfInterest snaps the rectangle to the search cache's grid. The
 * snapped area goes first to the injected feed service, then to the shared Ronin feed. Only one
 * such update is in flight at a time, and its completion callback sends the area again if it moved
 * in the meantime. The constructor builds the map and its two helpers, and Dispose releases them.
 */
using System;
using GameShared.Map;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;
using UnityEngine;

[Service]
public class CombatMapModel : NotificationObject, IDisposable
{
    /// <summary>
    /// Starts as an already-succeeded promise, so the first area change is never skipped; each feed
    /// update then replaces it with its own chain.
    /// </summary>
    IPromise areaOfInterestUpdatePromise = Promise.Success;

    public CombatMapModel(GameClient.MapSearchCache searchCache, FeedServiceClient.FeedService feedService, Turbine.Threading.Tasks.IUnityTaskScheduler unityTaskScheduler)
    {
        Turbine.Guard.Argument.IsNotNull(searchCache, "searchCache");
        Turbine.Guard.Argument.IsNotNull(feedService, "feedService");
        Turbine.Guard.Argument.IsNotNull(unityTaskScheduler, "unityTaskScheduler");
        
			SearchCache = searchCache;
			Feed = feedService;
			UnityTaskScheduler = unityTaskScheduler;


        map = new GameClient.Map.LayeredMap();
        resourceOwnerHelper = new GameClient.Map.MarchBasedResourceOwnerHelper(map);
        mapPreloadHelper = new GameClient.Map.MapPreloadHelper();
    }

	GameClient.MapSearchCache SearchCache {get;set;}
	FeedServiceClient.FeedService Feed {get; set;}
	Turbine.Threading.Tasks.IUnityTaskScheduler UnityTaskScheduler {get;set;}


    public ILayeredMap LayeredMap
    {
        get { return map; }
        set
        {
            SetProperty(ref map, value, "LayeredMap");
            // MapExtents is read from the map itself, so swapping the map must also announce that
            // MapExtents changed.
            RaisePropertyChanged("MapExtents");
        }
    }

    public MapRect MapExtents
    {
        get { return map.Extents; }
    }
  public MapRect AreaOfInterest
  {
    get { return areaOfInterest; }
    set
    {
      SetProperty(ref areaOfInterest, value, "AreaOfInterest", OnAreaOfInterestChanged);
    }
  }
  
  void OnAreaOfInterestChanged(MapRect oldArea, MapRect newArea)
  {
    if(areaOfInterestUpdatePromise.IsPending)
    {
      // skip this update because another one is still trying to complete
      return;
    }
    
    UpdateFeedAreaOfInterest(newArea);
  }
  
  void UpdateFeedAreaOfInterest(MapRect newArea)
  {
    // Snaps the area to the search cache's grid so both feeds cover the same cells the cache
    // searches; with 15x20 increments, (37,45,10,10) becomes (30,40,30,20).
    MapRect expandedSearchArea = SearchCache.ExpandSearchArea(newArea);
    
    // Convert.ToInt16 rounds to the nearest whole number and throws OverflowException for values
    // outside -32768..32767.
    short x = Convert.ToInt16(expandedSearchArea.X);
    short y = Convert.ToInt16(expandedSearchArea.Y);
    short width = Convert.ToInt16(expandedSearchArea.Width);
    short height = Convert.ToInt16(expandedSearchArea.Height);

    // The second subscription starts only after the first completes, and OnAreaOfInterestChanged
    // treats this whole chain as the pending update.
    areaOfInterestUpdatePromise =
      Feed.SetLocationDeferred(x, y, width, height)
        .ThenWaitFor(() => GameClient.RoninFeedService.Current.SetLocationDeferred<GameClient.MapServiceSubscriber>(x, y, width, height))
          .Then(() => {
            if(AreaOfInterest != newArea)
            {
              // our area of interest has changed again.  Fire again.
              // this is not ideal, but it will eventually make sure we get to the current position.
						UpdateFeedAreaOfInterest(AreaOfInterest);
            }
          });
  }

  public void Dispose()
  {
    resourceOwnerHelper.Dispose();
    if(LayeredMap is IDisposable)
    {
      (LayeredMap as IDisposable).Dispose();
    }
    // The IsDisposed check stops a repeated Dispose from disposing the preload helper a second
    // time.
    if(mapPreloadHelper != null && !mapPreloadHelper.IsDisposed)
    {
      mapPreloadHelper.Dispose();
    }
  }
        
    private GameShared.Map.ILayeredMap map;
    private MapRect areaOfInterest;
    private GameClient.Map.MarchBasedResourceOwnerHelper resourceOwnerHelper;
    private GameClient.Map.MapPreloadHelper mapPreloadHelper;
}
