/*
 * Client-side cache of seat-of-power data per seat and the list of recent ownership changes.
 * Owner-change feed events, including those the feed returns when the listener is added, update
 * the change list and mark seat entries dirty. Callers such as UpdateIfVisible then queue dirty
 * seats. The queue is drained in batches of at most maxRequestSize, one batch per grace period, by
 * a single delay coroutine. Batch responses fill the entries, and failed batches mark their seats
 * dirty again. A separate coroutine refreshes every entry's bubble and cooldown timers once a
 * second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Turbine.Unity;
using UnityEngine;
using GameShared;
using GameShared.Map;
using SeatOfPowerServiceClient;
using GameClient.SeatsOfPower;
using GameClient.SeatsOfPower.FeedEvents;
using MapServiceClient;

namespace GameClient.SeatsOfPower
{
    [Service]
    public class SeatsOfPowerModel : NotificationObject, IInitializeService
    {
        public static DataID kingsLandingDID = DataID.GetOrCreate("seat_kingsLanding");


        /// <summary>
        /// Names of GameConstantTable rows read once in the constructor; later changes to the table
        /// have no effect.
        /// </summary>
        private static readonly string requestGracePeriodConstantName = "SoPRequestGracePeriod";
        private static readonly string requestMaxSizeConstantName = "SoPRequestMaxSize";
        private static readonly float updateDelay = 1f;

        private SeatOfPowerService seatOfPowerService;
        private List<DataID> seatsToRequest = new List<DataID>();
        private MapPresenter mapPresenter;

        /// <summary>
        /// Seats in this set are still queued by UpdateIfVisible when they are outside the area of
        /// interest.
        /// </summary>
        public HashSet<DataID> seatsWatching = new HashSet<DataID>();

        /// <summary>
        /// Ownership changes for seats whose InfluenceTier is at this value or above also show a
        /// slow cookie dialog.
        /// </summary>
        private const int kingdomInfluenceTier = 3;

        private IUnityTaskScheduler unityTaskScheduler;
        private int maxRequestSize;
        /// <summary>
        /// Counts change entries with an ID above lastSeatChangeID; MarkAllOwnerChangedEventsViewed
        /// sets it back to zero.
        /// </summary>
        private int unviewedSeatChangeCount = 0;
        /// <summary>
        /// Highest change-event ID counted so far; loaded from PlayerPrefs in Initialize and raised
        /// in UpdateSeatsOfPowerChanged.
        /// </summary>
        private long lastSeatChangeID = 0;

        private static string seatsChangedEventID = "seatsChangedEventID";

        private Turbine.Collections.NotifyList<SeatsOfPowerOwnerChangedEntry> seatsOfPowerChanged = new Turbine.Collections.NotifyList<SeatsOfPowerOwnerChangedEntry>();
        private Dictionary<GameShared.DataID, SeatsOfPowerModelEntry> seatsOfPowerEntries = new Dictionary<GameShared.DataID, SeatsOfPowerModelEntry>();
        private SeatOfPowerOwnerChangedEventDispatcher ownerChangedDispatcher = null;
        private Turbine.Logging.ILogger Log { get; set; }
        /// <summary>
        /// Non-null while a batch delay is pending; TriggerSeatRequest uses it to keep at most one
        /// delay coroutine running.
        /// </summary>
        private Coroutine requestDelayCoroutine = null;
        private WaitForSeconds requestDelayWait;
        private WaitForSeconds updateDelayWait;

        public SeatsOfPowerModel(
            SeatOfPowerService seatOfPowerService,
            IUnityTaskScheduler unityTaskScheduler,
            ILogManager logManager,
            MapPresenter mapPresenter = null)
        {
            this.seatOfPowerService = seatOfPowerService;
            this.mapPresenter = mapPresenter;

            this.unityTaskScheduler = unityTaskScheduler;
            Log = logManager.GetLogger<SeatsOfPowerModel>();


            // The grace period, in seconds, is the wait before each batch request; the size
            // constant is truncated to int by the cast.
            float requestGracePeriod = StaticDataProvider.Get<GameConstantTable>().Get(DataID.GetOrCreate(requestGracePeriodConstantName)).Value;
            requestDelayWait = new WaitForSeconds(requestGracePeriod);
            maxRequestSize = (int)StaticDataProvider.Get<GameConstantTable>().Get(DataID.GetOrCreate(requestMaxSizeConstantName)).Value;

            updateDelayWait = new WaitForSeconds(SeatsOfPowerModel.updateDelay);
        }

        /// <summary>
        /// Must run after construction: it creates the dispatcher, subscribes to the feed and
        /// starts the timer coroutine.
        /// </summary>
        public void Initialize()
        {
            unityTaskScheduler.QueueTask(delegate ()
            {
                // Runs through the Unity task scheduler; the saved value defaults to 0 when no
                // change was ever marked viewed.
                lastSeatChangeID = PlayerPrefsExtensions.GetLong(SeatsOfPowerModel.seatsChangedEventID, 0);
            });

            ownerChangedDispatcher = new SeatOfPowerOwnerChangedEventDispatcher();

            // The listener returns earlier feed events, which are replayed through the same
            // handler so the change list includes history.
            var events = RoninFeedService.Current.AddListener<MapServiceSubscriber, SeatOfPowerOwnerChanged>(MapServiceSubscriber.SopCategory, MapPersistenFeed_SeatOfPowerOwnerChanged);

            if (events != null)
            {
                foreach (var ev in events)
                {
                    try
                    {
                        // A failure in one replayed event is logged and the loop continues with
                        // the rest.
                        MapPersistenFeed_SeatOfPowerOwnerChanged(this, (SeatOfPowerOwnerChanged)ev);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Failed to send a previous event {0}", ex);
                    }
                }
            }

            UnityTaskScheduler.StartCoroutine(DelayedUpdateCoroutine);
        }

        public static SeatsOfPowerModel Current
        {
            get
            {
                return ServiceProvider.Current.GetRequiredService<SeatsOfPowerModel>();
            }
        }

        #region Set/Get Accessors

        public Turbine.Collections.NotifyList<SeatsOfPowerOwnerChangedEntry> SeatsOfPowerChanged
        {
            get
            {
                return seatsOfPowerChanged;
            }

            set
            {
                SetProperty(ref seatsOfPowerChanged, value, "SeatsOfPowerChanged");
            }
        }

        public int UnviewedSeatChangeCount
        {
            get
            {
                return unviewedSeatChangeCount;
            }
            set
            {
                SetProperty(ref unviewedSeatChangeCount, value, "UnviewedSeatChangeCount");
            }
        }

        public SeatOfPowerOwnerChangedEventDispatcher OwnerChangedEventDispatcher
        {
            get { return ownerChangedDispatcher; }
        }

        #endregion


        /// <summary>
        /// Creates an empty entry on first use, so every lookup through this method adds the seat
        /// to the cache.
        /// </summary>
        public SeatsOfPowerModelEntry GetOrCreateEntry(GameShared.DataID did)
        {
            SeatsOfPowerModelEntry entry;
            if (seatsOfPowerEntries.TryGetValue(did, out entry) == false)
            {
                entry = new SeatsOfPowerModelEntry(did);
                seatsOfPowerEntries.Add(did, entry);
            }
            return entry;
        }

        public bool TryGetEntry(DataID seatID, out SeatsOfPowerModelEntry entry)
        {
            return seatsOfPowerEntries.TryGetValue(seatID, out entry);
        }

        /// <summary>
        /// Linear scan over all cached seats that returns the first entry whose OwnerIID matches,
        /// or null.
        /// </summary>
        public SeatsOfPowerModelEntry GetSeatOfPowerBySeatOwnerId(Guid ownerId)
        {
            foreach (var entry in seatsOfPowerEntries)
            {
                if (entry.Value.OwnerIID.Equals(ownerId))
                    return entry.Value;
            }

            return null;
        }

        /// <summary>
        /// Loops forever, waking every updateDelay seconds. A failing entry is logged and does not
        /// stop the other entries from updating.
        /// </summary>
        private IEnumerator DelayedUpdateCoroutine()
        {
            while (true)
            {
                yield return updateDelayWait;
                foreach (var entry in seatsOfPowerEntries.Values)
                {
                    try
                    {
                        entry.UpdateTimeRemainingOnBubble();
                        entry.UpdateTimeRemainingOnCooldown();
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Failed to update bubble and/or cooldown {0}", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Same filtering as AddSeatToBackOfRequestList, but the seat goes ahead of all queued
        /// seats and so joins the next batch.
        /// </summary>
        public void InsertSeatAtFrontOfRequestList(DataID seatID)
        {
            var metadata = StaticDataProvider.Get<SeatOfPowerTable>().Get(seatID);
            if (!metadata.Enabled)
                return;

            var entry = GetOrCreateEntry(seatID);
            // Only dirty seats that are not already queued get in. Clearing Dirty here prevents
            // the same seat from being queued twice.
            if (!entry.Dirty || seatsToRequest.Contains(seatID))
                return;
            entry.Dirty = false;
            seatsToRequest.Insert(0, seatID);

            TriggerSeatRequest();
        }

        public void AddSeatToBackOfRequestList(DataID seatID)
        {
            var metadata = StaticDataProvider.Get<SeatOfPowerTable>().Get(seatID);
            if (!metadata.Enabled)
                return;

            var entry = GetOrCreateEntry(seatID);
            if (!entry.Dirty || seatsToRequest.Contains(seatID))
                return;
            entry.Dirty = false;
            seatsToRequest.Add(seatID);

            TriggerSeatRequest();
        }

        private void TriggerSeatRequest()
        {
            // Nothing starts while a delay is pending; that coroutine calls back here when it
            // finishes, so queued seats are still drained.
            if (requestDelayCoroutine != null || seatsToRequest.Count == 0)
                return;

            requestDelayCoroutine = MonoBehaviourHost.Instance.StartCoroutine(RequestDelay());
        }

        private IEnumerator RequestDelay()
        {
            yield return requestDelayWait;
            // Cleared before sending so that the TriggerSeatRequest call below can start the next
            // delay if seats remain.
            requestDelayCoroutine = null;
            RequestNewSeatDataDeferred();
            TriggerSeatRequest();
        }

        private IPromise RequestNewSeatDataDeferred()
        {
            // Takes at most maxRequestSize seats from the front of the queue. With 25 queued and a
            // maximum of 10, three grace periods send batches of 10, 10 and 5.
            int requestCount = Math.Min(seatsToRequest.Count, maxRequestSize);
            List<DataID> seatsRequesting = new List<DataID>(requestCount);
            seatsRequesting.AddRange(seatsToRequest.GetRange(0, requestCount));
            seatsToRequest.RemoveRange(0, requestCount);

            Log.Info("Requesting seat data for {0} SoPs", seatsRequesting.Count);

            return seatOfPowerService.GetSeatsOfPowerDeferred(PlayerModel.Current.MapId, seatsRequesting).Then(unityTaskScheduler, delegate (SeatOfPowerCollectionResponse seatResponse)
            {
                UpdateFromRequest(seatResponse);
            }).Catch(delegate (Exception exception)
            {
                HandleGetSeatsOfPowerError(exception);
                // A failed batch sets its seats dirty again; this does not re-queue them, so a
                // later Add or Insert call must queue them.
                foreach (var reqSeatID in seatsRequesting)
                {
                    var entry = GetOrCreateEntry(reqSeatID);
                    entry.Dirty = true;
                }
            });
        }

        private void UpdateFromRequest(SeatOfPowerCollectionResponse seatResponse)
        {
            // Each seat is updated in its own try, so one bad seat in the response does not stop
            // the others.
            foreach (var intSeatID in seatResponse.seatsOfPower.Keys)
            {
                try
                {
                    var seatID = DataIDService.Current.GetDataIDByID(intSeatID);
                    var seatRequestObject = seatResponse.seatsOfPower[seatID];
                    var seatEntry = GetOrCreateEntry(seatID);
                    seatEntry.UpdateFromCache(seatRequestObject);
                }
                catch (Exception ex)
                {
                    Log.Error("Error when updating a SoP from server request {0}", ex);
                }
            }
        }

        private void HandleGetSeatsOfPowerError(Exception ex)
        {
            var gameException = ex as GameException<SeatOfPowerService.GetCollectionStatus>;
            if (gameException != null)
            {
                Log.Error("Error getting seats of power info. Error status: {0} \n{1}", gameException.status, gameException);
            }
            else
            {
                Log.Error("Unknown error getting seats of power info \n{0}", ex);
            }
        }

        public void MarkAllOwnerChangedEventsViewed()
        {
            if (SeatsOfPowerChanged != null && SeatsOfPowerChanged.Count > 0)
            {
                // The newest change sits at index 0, so its ID marks everything in the list as
                // seen for later sessions.
                PlayerPrefsExtensions.SetLong(SeatsOfPowerModel.seatsChangedEventID, SeatsOfPowerChanged[0].ChangeEvent.Id);
                UnviewedSeatChangeCount = 0;
            }
        }

        private void MapPersistenFeed_SeatOfPowerOwnerChanged(object sender, SeatOfPowerOwnerChanged e)
        {
            // Runs for every event, old or new, so replayed history still fills the change list.
            var newEventEntry = UpdateSeatsOfPowerChanged(e);

            var timeDiff = DateTimeService.Current.UtcNow - e.Timestamp;

            // throw away old creep envent
            bool isEventToOld = timeDiff.TotalSeconds > 5;

            // Only events at most 5 seconds old mark the seat dirty or show a cookie. One stamped
            // 3 seconds ago counts; one stamped 10 seconds ago only updates the list.
            if (!isEventToOld)
            {
                var seatEntry = GetOrCreateEntry(e.SeatID);

                // If I was involved, force an update
                try
                {
                    // An exception here, for example with no local player yet, is swallowed and
                    // ForceUpdate keeps its old value.
                    seatEntry.ForceUpdate = e.Owner == PlayerModel.Current.MyPlayer.PlayerId || e.PreviousOwner == PlayerModel.Current.MyPlayer.PlayerId;
                }
                catch { }

                seatEntry.Dirty = true;

                // newEventEntry is null when the owner did not change, so no cookie is shown for
                // such events.
                if (newEventEntry != null && newEventEntry.SeatData.InfluenceTier >= kingdomInfluenceTier)
                {
                    DialogUtils.CreateCookie(
                        newEventEntry.Title,
                        newEventEntry.NewName,
                        DialogUtils.CookieType.SLOW,
                        newEventEntry.SeatData.Thumbnail);
                }
            }
        }

        /// <summary>
        /// Returns the change entry this event merged into or created, or null when the owner is
        /// unchanged. For a non-combat event, an existing entry for the same seat whose bubble
        /// window contains the event's timestamp absorbs the change. If the event's previous owner
        /// was that entry's new owner, the entry is removed from the list and returned; otherwise
        /// its new owner is updated. An exception on one entry is logged and the search continues.
        /// </summary>
        private SeatsOfPowerOwnerChangedEntry UpdateSeatsOfPowerChanged(SeatOfPowerOwnerChanged e)
        {
            // Throw away events that don't change owners
            if (e.PreviousOwner == e.Owner)
                return null;

            // check for existing valid entry
            if (!e.Combat)
            {
                foreach (var entry in SeatsOfPowerChanged)
                {
                    try
                    {
                        if (e.SeatID == entry.SeatData.DID &&
                            e.Timestamp > entry.Timestamp &&
                            e.Timestamp < entry.BubbleExpire)
                        {
                            // remove items that end with an owner that was replaced
                            if (e.PreviousOwner == entry.NewOwner)
                            {
                                // Returning right away after removing keeps the foreach from
                                // continuing over the changed list.
                                SeatsOfPowerChanged.Remove(entry);
                                return entry;
                            }
                            else
                            {
                                entry.UpdateNewOwner(e);
                                return entry;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Exception while updating owner changed events \n{0}", ex);
                    }
                }
            }

            var newEntry = new SeatsOfPowerOwnerChangedEntry(e);
            SeatsOfPowerChanged.Insert(0, newEntry); // insert to front of list
            // Only events newer than the last counted ID add to the unviewed count, so replayed
            // events already counted do not add again.
            if (e.Id > lastSeatChangeID)
            {
                lastSeatChangeID = e.Id;
                UnviewedSeatChangeCount += 1;
            }

            return newEntry;
        }

        /// <summary>
        /// Forced updates jump the queue; otherwise a seat is queued only when it is in view, in
        /// kingdom mode, being watched, or the leaderboard panel is open.
        /// </summary>
        /// <summary>
        /// Fetches the seat's data now when it is out of date (taking it out of the queued batch);
        /// an up-to-date seat completes at once.
        /// </summary>
        public IPromise UpdateSeatDataIfNeededDeferred(DataID seatID)
        {
            // A seat with neither Dirty nor ForceUpdate set returns the completed Promise.Success
            // without contacting the service.
            SeatsOfPowerModelEntry entry = GetOrCreateEntry(seatID);
            if (!entry.Dirty && !entry.ForceUpdate)
            {
                return Promise.Success;
            }

            // Taking the seat out of the queue keeps the batch path from fetching it again.
            seatsToRequest.Remove(seatID);
            return seatOfPowerService.GetSeatsOfPowerDeferred(PlayerModel.Current.MapId, new List<DataID> { seatID }).Then(unityTaskScheduler, delegate (SeatOfPowerCollectionResponse seatResponse)
            {
                UpdateFromRequest(seatResponse);
            });
        }

        public void UpdateIfVisible(DataID seatID, bool forceUpdate)
        {
            // The checks run in order and the first match queues the seat. The queue methods still
            // skip seats that are disabled, not dirty or already queued; when nothing matches, the
            // seat is not queued.
            if (forceUpdate)
            {
                InsertSeatAtFrontOfRequestList(seatID);
                return;
            }

            if (IsInAreaOfInterest(seatID))
            {
                AddSeatToBackOfRequestList(seatID);
                return;
            }

            if (GameModeManager.Current.CurrentMode == eGameMode.Kingdom)
            {
                AddSeatToBackOfRequestList(seatID);
                return;
            }

            if (seatsWatching.Contains(seatID))
            {
                AddSeatToBackOfRequestList(seatID);
                return;
            }

            //  if the leaderboard is open, we update all the Seat of Powers
            if (PanelViewService.Current.PanelViewStack.CurrentPanelType == PanelType.AllegianceStarcountLeaderboard)
            {
                AddSeatToBackOfRequestList(seatID);
                return;
            }
        }

        private bool IsInAreaOfInterest(DataID seatID)
        {
            // mapPresenter is an optional constructor argument; without it no seat counts as in
            // the area of interest.
            if (null == mapPresenter)
                return false;

            MapRect extents = GetExtents(seatID);
            if (!mapPresenter.AreaOfInterest.Intersects(extents))
                return false;

            return true;
        }

        /// <summary>
        /// Throws NullReferenceException when the translated table or the seat's rect is missing,
        /// and that exception reaches UpdateIfVisible's caller.
        /// </summary>
        private GameShared.Map.MapRect GetExtents(DataID seatID)
        {
            SeatOfPowerTranslatedDataTable svrData = StaticDataProvider.Get<SeatOfPowerTranslatedDataTable>();
            if (svrData == null)
                throw new NullReferenceException("Error: No seat of power metadata table found.");

            MapRect rect;
            if (!svrData.TryGetRect(seatID, out rect))
                throw new NullReferenceException("Error: No map location found for seat ID: " + seatID);

            return rect;
        }
    }
}
