/*
 * Holds march map objects for the current search rectangle, keyed by march id, and reports what
 * was added, updated or removed through the Updated event. Map-feed march changes, resync and
 * entering the combat map all go through MarkCacheDirty, which is ignored outside combat-map mode
 * and throttles searches to one per grace period. Each search result replaces the set of cached
 * marches, refreshes the march metadata cache and dirties the map's march layer. Combat-result
 * feed events attach a result to a march already cached and report it as an update.
 */
using Turbine;
namespace GameClient
{
    using FeedServiceClient;
    using GameShared;
    using GameShared.Map;
    using MarchServiceClient;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Turbine.ComponentModel;
    using Turbine.Logging;
    using Turbine.Threading.Deferrable;
    using Turbine.Threading.Tasks;
    using UnityEngine;
    using ILogger = Turbine.Logging.ILogger;

    [Turbine.ComponentModel.Service]
    public class MarchMapObjectCache : NotificationObject, IInitializeService, IResyncable
    {
        /// <summary>
        /// Minimum gap between a search and the next one started through MarkCacheDirty.
        /// </summary>
        private static readonly TimeSpan GracePeriod = TimeSpan.FromMilliseconds(500);

        public event EventHandler<MapObjectsUpdatedEventArgs> Updated;

        /// <summary>
        /// Keyed by MarchResponseObject.id; RemoveMapObject removes entries by the object's
        /// InstanceID.
        /// </summary>
        private Dictionary<long, MarchMapObject> cachedMarches = new Dictionary<long, MarchMapObject>();

        /// <summary>
        /// True while a refresh has been asked for but not yet started. UpdateCacheDeferred clears
        /// it, and so does MarkCacheDirty outside the combat map.
        /// </summary>
        private bool cacheDirty;
        private MapRect rect = new MapRect(0, 0, 1, 1); // default is 1 by 1 square around 0,0
        /// <summary>
        /// Starts at MinValue, so the first MarkCacheDirty searches immediately.
        /// </summary>
        private DateTime lastRequestTime = DateTime.MinValue;
        /// <summary>
        /// One instance is reused and cleared at the start of each UpdateCache, so its contents
        /// hold only for the duration of the event.
        /// </summary>
        private MapObjectsUpdatedEventArgs updatedEventArgs = new MapObjectsUpdatedEventArgs(MapLayerType.MARCH);

        private RoninFeedService roninFeedService;
        private MarchMetadataCache marchMetadataCache;

        /// <summary>
        /// Returns the live dictionary; changes made through it change the cache.
        /// </summary>
        public Dictionary<long, MarchMapObject> CachedMarches
        {
            get { return this.cachedMarches; }
        }

        public MarchMapObjectCache(PlayerModel playerModel, IMarchService marchService, MarchMetadataCache marchMetadataCache, 
            RoninFeedService roninFeedService, IUnityTaskScheduler unityTaskScheduler, ILogManager logManager)
        {
            this.PlayerModel = playerModel;
            this.roninFeedService = roninFeedService;
            this.MarchService = marchService;
            this.marchMetadataCache = marchMetadataCache;
            this.Scheduler = unityTaskScheduler;
            this.Log = logManager.GetLogger<MarchMapObjectCache>();

            // Entering the combat map marks the cache dirty, which starts a search for the stored
            // rectangle.
            GameModeManager.Current.GameModeTransitionComplete += this.OnGameModeChanged;
        }

        private PlayerModel PlayerModel { get; set; }
        private IUnityTaskScheduler Scheduler { get; set; }

        protected ILogger Log { get; private set; }

        /// <summary>
        /// Feed listeners are added here rather than in the constructor.
        /// </summary>
        public void Initialize()
        {
            this.roninFeedService.AddListener<PlayerInfoServiceSubscriber, PvECombatEvent>(PlayerInfoServiceSubscriber.CombatCategory, this.OnMarchResult<PvECombatEvent>);
            this.roninFeedService.AddListener<PlayerInfoServiceSubscriber, PvPCombatEvent>(PlayerInfoServiceSubscriber.CombatCategory, this.OnMarchResult<PvPCombatEvent>);
            this.roninFeedService.AddListener<MapServiceSubscriber, MarchChanged>(MapServiceSubscriber.MarchCategory, this.MapFeed_MarchChanged);
        }

        private void OnGameModeChanged(object sender, EventArgs args)
        {
            if (GameModeManager.Current.CurrentMode == eGameMode.CombatMap)
            {
                this.MarkCacheDirty();
            }
        }

        /// <summary>
        /// Fetches the event's long data, then attaches the result to the cached march and reports
        /// that march as updated. A result for a march not in the cache is dropped.
        /// </summary>
        private void OnMarchResult<T>(object sender, T result) where T : FeedEventData, IMarchResult
        {
            Turbine.ServiceProvider
                .Current
                .GetRequiredService<FeedService>()
                .RequestLongDataDeferred(result)
                .Then(
                    delegate
                    {
                        MarchMapObject objectForMarch;
                        if (this.TryGetMarch(result.MarchId, out objectForMarch))
                        {
                            objectForMarch.MarchResult = result;
                            // Tell the cache to update this.
                            this.InsertOrUpdateInCache(objectForMarch.MarchData);
                        }
                    }
                );
        }

        /// <summary>
        /// Any march change marks the cache dirty; the event itself is not inspected.
        /// </summary>
        private void MapFeed_MarchChanged(object sender, MarchChanged arg)
        {
            this.MarkCacheDirty();
        }

        public bool TryGetMarch(long marchId, out MarchMapObject result)
        {
            return this.cachedMarches.TryGetValue(marchId, out result);
        }

        public IEnumerable<MarchMapObject> CachedMapObjects
        {
            get { return this.cachedMarches.Values; }
        }

        public IMarchService MarchService { get; private set; }

        public MapRect Rect
        {
            get { return this.rect; }
        }

        /// <summary>
        /// Asks for a refresh of the stored rectangle: at once if the last search was more than
        /// GracePeriod ago, otherwise after the remaining time.
        /// </summary>
        public void MarkCacheDirty()
        {
            if (GameModeManager.Current.CurrentMode != eGameMode.CombatMap)
            {
                this.cacheDirty = false;
                return;
            }

            if (this.cacheDirty)
            {
                // A refresh is already pending, so repeated marks coalesce into it.
                return; // it's already marked as dirty so leave it alone
            }

            this.cacheDirty = true;

            DateTime now = DateTimeService.Current.UtcNow;
            if (now - this.lastRequestTime > GracePeriod)
            {
                this.UpdateCacheDeferred();
            }
            else
            {
                // Example: the last search was 200 ms ago, so the coroutine waits 0.3 s.
                TimeSpan timeDifference = now - this.lastRequestTime;
                double waitTime = GracePeriod.TotalSeconds - timeDifference.TotalSeconds;
                this.Scheduler.StartCoroutine(WaitThenUpdateCache(waitTime));
            }
        }
        
        private IEnumerable WaitThenUpdateCache(double waitTime)
        {
            yield return new WaitForSeconds((float) waitTime);
            // Skips the search if UpdateCacheDeferred already ran during the wait and cleared the
            // flag.
            if (this.cacheDirty)
            {
                this.UpdateCacheDeferred();
            }
        }

        /// <summary>
        /// Takes the current march responses and removed object ids, updates the cache, and dispatches an updated event to notify anyone needing an update 
        /// </summary>
        private void UpdateCache(List<MarchResponseObject> marchResponses, IEnumerable<long> removedObjectIDs)
        {
            // The removed ids are enumerated before any entry is added or changed, so the lookups
            // below find every removed object.
            this.updatedEventArgs.Clear();
            foreach (long removedObjectID in removedObjectIDs)
            {
                updatedEventArgs.MarkRemoved(this.cachedMarches[removedObjectID]);
            }

            foreach (MarchResponseObject marchResponse in marchResponses)
            {
                bool updated;
                // update or add it in the cache
                MarchMapObject cacheObj = this.UpdateOrAddCacheObjectFor(marchResponse, out updated);
                // A march that was not cached before is reported as added; a cached one is
                // reported as updated.
                if (!updated)
                {
                    updatedEventArgs.MarkAdded(cacheObj);
                }
                else
                {
                    updatedEventArgs.MarkUpdated(cacheObj);
                }
            }

            // notify anyone listening of the update
            SendUpdateEvent(updatedEventArgs);

            // remove any lingering objects from the cache
            foreach (IMapObject removedObject in updatedEventArgs.Removed)
            {
                // Removal happens after the event, so handlers can still look up removed marches
                // by id.
                RemoveMapObject(removedObject);
            }
        }

        /// <summary>
        /// Adds or updates one march and reports nothing as removed.
        /// </summary>
        public void InsertOrUpdateInCache(MarchResponseObject marchResponse)
        {
            UpdateCache(new List<MarchResponseObject> { marchResponse }, new List<long>());
        }

        private MarchMapObject UpdateOrAddCacheObjectFor(MarchResponseObject marchResponse, out bool updated)
        {
            MarchMapObject marchMapObject;
            // updated is true exactly when the id was already cached; the existing object is then
            // refreshed in place, so references to it stay valid.
            updated = this.cachedMarches.TryGetValue(marchResponse.id, out marchMapObject);
            if (updated)
            {
                this.cachedMarches[marchResponse.id].SetMarchData(marchResponse);
            }
            else
            {
                marchMapObject = new MarchMapObject(marchResponse);
                this.cachedMarches[marchResponse.id] = marchMapObject;
            }
            return marchMapObject;
        }

        private void SendUpdateEvent(MapObjectsUpdatedEventArgs updateArgs)
        {
            if (null == this.Updated)
            {
                return;
            }
            this.Updated(this, updateArgs);
        }

        /// <summary>
        /// Returns cached ids missing from the response. Except is lazy, so the ids are computed
        /// when UpdateCache first iterates them, before the cache changes.
        /// </summary>
        private IEnumerable<long> FindRemovedObjects(IEnumerable<MarchResponseObject> currentMarchResponses)
        {
            return this.cachedMarches.Keys.Except(currentMarchResponses.Select(newObject => newObject.id));
        }

        /// <summary>
        /// Stores the rectangle for later refreshes and clears the dirty flag before the request,
        /// so marks made while it is in flight start a new refresh. The returned promise yields
        /// every cached march.
        /// </summary>
        public IPromise<IEnumerable<IMapObject>> UpdateCacheDeferred(MapRect _rect)
        {
            this.lastRequestTime = DateTimeService.Current.UtcNow;
            this.cacheDirty = false;
            this.rect = _rect;
            // Each rectangle coordinate is rounded to the nearest integer for the request.
            MarchServiceClient.SearchMarchesRequest request = new MarchServiceClient.SearchMarchesRequest
            {
                mapId = this.PlayerModel.MapId,
                rect = new GameShared.Map.MapRect(Mathf.RoundToInt(this.rect.X), Mathf.RoundToInt(this.rect.Y), Mathf.RoundToInt(this.rect.Width), Mathf.RoundToInt(this.rect.Height))
            };

            return MarchService
                .SearchMarchesDeferred(request)
                .Then((MarchServiceClient.MarchCollectionResponse response) =>
                {
                    // Metadata is replaced before the cache update and the Updated event run.
                    this.UpdateMetadataCache(response.metadata);
                    IEnumerable<long> removedMarches = FindRemovedObjects(response.marches);
                    this.UpdateCache(response.marches, removedMarches);
                    MapPresenter.Current.DirtyLayer(MapLayerType.MARCH);
                    
                    return this.CachedMapObjects.Cast<IMapObject>();
                })
                .Catch((Exception exception) =>
                {
                    this.Log.Error("SearchMarchesDeferred Error!\n{0}", new object[] {exception} );
                    // Rethrown so the caller's promise fails instead of resolving.
                    throw (exception);
                });
        }

        private void UpdateMetadataCache(MetadataSet metadataSet)
        {
            this.marchMetadataCache.ReplaceCachedData(metadataSet);
        }

        /// <summary>
        /// Refreshes using the last rectangle passed to the public overload, or the 1 by 1 default.
        /// </summary>
        private IPromise<IEnumerable<IMapObject>> UpdateCacheDeferred()
        {
            return UpdateCacheDeferred(this.rect);
        }

        private void RemoveMapObject(IMapObject mapObj)
        {
            this.cachedMarches.Remove(mapObj.InstanceID);
        }

        public ResyncImportanceType ResyncImportance
        {
            get { return ResyncImportanceType.NonCritical; }
        }

        /// <summary>
        /// Only marks the cache dirty and returns at once; the returned promise does not wait for
        /// any search.
        /// </summary>
        public IPromise Resync(ResyncReason reason)
        {
            this.MarkCacheDirty();
            return Promise.FromSuccess();
        }
    }
}
