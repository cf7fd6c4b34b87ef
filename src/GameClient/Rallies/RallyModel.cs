/*
 * Keeps the client's list of active rallies in step with a rally event feed, keyed by each rally's
 * owner march ID. Create, engage and destroy events arrive on the persistent channel, and join and
 * leave events arrive on the non-persistent one; they add rallies, mark them Dirty or remove them.
 * While the feed reports that it is replaying earlier events, create and destroy IDs are buffered
 * and reconciled once the replay ends. Dirty rallies are refreshed through the march service;
 * after each request the per-frame Update hook stays registered only while rallies remain, and
 * RalliesUpdated is raised. A coroutine refreshes the local player's march times once a second.
 */
using GameShared;
using MarchServiceClient;
using System;
using System.Collections;
using System.Collections.Generic;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;

namespace GameClient.Rallies
{
    [Service]
    public class RallyModel : NotificationObject, IInitializeService
    {
        const string Rallying = "Rallying";

        private ILogger log;
        private IUnityTaskScheduler scheduler;
        /// <summary>
        /// Rallies are found by OwnerMarchID with a linear scan, so each lookup costs time in
        /// proportion to the list length.
        /// </summary>
        private NotifyList<Rally> activeRallies = new NotifyList<Rally>();
        private RallyFeedEventSubscribers rallyFeedEventSubscribers;
        private int rallyLimit = 5;
        private int allyLimit = 5;
        private int troopLimit = 10000;
        /// <summary>
        /// Adjusted by hand next to every add and remove on activeRallies rather than read from its
        /// Count, so the two must change together.
        /// </summary>
        private int activeRallyCount;
        /// <summary>
        /// True while the feed replays earlier events; it decides whether create and destroy events
        /// are buffered or applied at once.
        /// </summary>
        private bool gettingPreviousEvents;
        /// <summary>
        /// Scratch list rebuilt by HandlePreviousEvents: buffered created IDs that have no matching
        /// buffered destroy.
        /// </summary>
        private List<long> ralliesToCreate = new List<long>();
        /// <summary>
        /// Rally IDs from create events received during a replay.
        /// </summary>
        private List<long> existingRalliesCreated = new List<long>();
        /// <summary>
        /// Rally IDs from destroy events received during a replay.
        /// </summary>
        private List<long> existingRalliesDestroyed = new List<long>();

        /// <summary>
        /// Starts at MinValue so the first Update call always passes the one-second throttle.
        /// </summary>
        private DateTime lastUpdate = DateTime.MinValue;

        private static string rallyIconPng = "icon_rally.png";

        private MarchServiceClient.IMarchService marchService;

        public RallyModel(IUnityTaskScheduler unityTaskScheduler, RallyFeedEventSubscribers rallyFeedEventSubscribers,
            MarchServiceClient.IMarchService marchService, ILogManager logManager)
        {
            scheduler = unityTaskScheduler;
            this.rallyFeedEventSubscribers = rallyFeedEventSubscribers;
            this.marchService = marchService;
            this.log = logManager.GetLogger<RallyModel>();
        }
        public event Action RalliesUpdated;
        public event Action<Rally> RallyDestroyed;

        public void Initialize()
        {
            // The feed's status changes drive GettingExistingRallies, which switches the event
            // handlers between buffering and live handling.
            rallyFeedEventSubscribers.GetEventsStatusChange += RallyFeed_GetEventStatus;

            AddListeners();
            // The coroutine loops forever, so it runs for as long as the scheduler keeps it.
            scheduler.StartCoroutine(TickMyRalliesCoroutine);
        }

        private IEnumerator TickMyRalliesCoroutine()
        {
            // A single wait object is reused on every pass of the loop.
            WaitForSeconds waitTime = new WaitForSeconds(1);
            while (true)
            {
                // Only rallies the local player takes part in are touched, and because of the
                // break only the first own march in each one is updated.
                foreach (Rally currentRally in ActiveRallies)
                {
                    if (currentRally.AmIParticipating)
                    {
                        foreach (RallyMarch currentMarch in currentRally.Marches)
                        {
                            if (currentMarch.IsMyMarch)
                            {
                                currentMarch.March.UpdateTime();
                                break;
                            }
                        }

                    }
                }
                yield return waitTime;
            }
        }

        private void AddListeners()
        {
            rallyFeedEventSubscribers.TryAddListener<RallyCreateEvent>(RallyFeedEventSubscribers.Channel.Persistent, RallyFeed_RallyCreateEventReceived);
            rallyFeedEventSubscribers.TryAddListener<RallyEngageEvent>(RallyFeedEventSubscribers.Channel.Persistent, RallyFeed_RallyEngageEventReceived);
            rallyFeedEventSubscribers.TryAddListener<RallyDestroyEvent>(RallyFeedEventSubscribers.Channel.Persistent, RallyFeed_RallyDestroyEventReceived);

            rallyFeedEventSubscribers.TryAddListener<RallyJoinEvent>(RallyFeedEventSubscribers.Channel.NonPersistent, RallyFeed_RallyJoinEventReceived);
            rallyFeedEventSubscribers.TryAddListener<RallyLeaveEvent>(RallyFeedEventSubscribers.Channel.NonPersistent, RallyFeed_RallyLeaveEventReceived);
        }

        public NotifyList<Rally> ActiveRallies
        {
            get
            {
                return activeRallies;
            }
            set
            {
                SetProperty(ref activeRallies, value);
            }
        }

        public int ActiveRallyCount
        {
            get
            {
                return activeRallyCount;
            }
            set
            {
                SetProperty(ref activeRallyCount, value);
            }
        }

        public int RallyLimit
        {
            get
            {
                return rallyLimit;
            }
            set
            {
                SetProperty(ref rallyLimit, value);
            }
        }

        public int AllyLimit
        {
            get
            {
                return allyLimit;
            }
            set
            {
                SetProperty(ref allyLimit, value);
            }
        }

        public int TroopLimit
        {
            get
            {
                return troopLimit;
            }
            set
            {
                SetProperty(ref troopLimit, value);
            }
        }

        public bool GettingExistingRallies
        {
            get
            {
                return gettingPreviousEvents;
            }
            set
            {
                // The branch runs only when SetProperty reports that the value changed, so setting
                // the same value twice neither clears the buffers nor reconciles them again.
                if (SetProperty(ref gettingPreviousEvents, value, "GettingPreviousEvents"))
                {
                    if (GettingExistingRallies)
                    {
                        // Entering a replay starts all three buffers empty, so IDs left over from
                        // an earlier replay are not applied again.
                        ralliesToCreate.Clear();
                        existingRalliesCreated.Clear();
                        existingRalliesDestroyed.Clear();
                    }
                    else
                    {
                        // Leaving a replay applies the buffered creates and destroys in one pass.
                        HandlePreviousEvents();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first rally whose OwnerMarchID equals the given ID, or null if none matches.
        /// </summary>
        public Rally GetRally(long rallyID)
        {
            foreach (Rally currentRally in ActiveRallies)
            {
                if (currentRally.OwnerMarchID == rallyID)
                {
                    return currentRally;
                }
            }
            return null;
        }

        /// <summary>
        /// Example: created {1,2,3} and destroyed {2,4} give ralliesToCreate {1,3}; rallies 1 and 3
        /// are found or added and marked Dirty, then 2 and 4 are removed if they are present, for
        /// example from before the replay.
        /// </summary>
        private void HandlePreviousEvents()
        {
            ralliesToCreate.Clear();
            if (!GettingExistingRallies && existingRalliesCreated.Count > 0)
            {
                foreach (long rallyCreatedID in existingRalliesCreated)
                {
                    bool dontUse = false;
                    foreach (long rallyDestroyedID in existingRalliesDestroyed)
                    {
                        if (rallyCreatedID == rallyDestroyedID)
                        {
                            dontUse = true;
                            break;
                        }
                    }
                    if (!dontUse)
                    {
                        ralliesToCreate.Add(rallyCreatedID);
                    }
                }

                foreach (long newRally in ralliesToCreate)
                {
                    Rally createdRally = GetOrCreateRally(newRally);
                    // Marking the rally Dirty makes the next UpdateAllDirtyRallies fetch its full
                    // data.
                    createdRally.Dirty = true;
                }
            }

            // The destroy pass runs even when no creates were buffered, and RallyDestroyed is
            // raised only for rallies that were actually removed.
            foreach (long rallyDestroyedID in existingRalliesDestroyed)
            {
                Rally destroyedRally = GetRally(rallyDestroyedID);
                if (destroyedRally != null && ActiveRallies.Remove(destroyedRally))
                {
                    ActiveRallyCount--;
                    if (RallyDestroyed != null)
                    {
                        RallyDestroyed(destroyedRally);
                    }
                }
            }
        }

        private void RallyFeed_RallyCreateEventReceived(object sender, RallyCreateEvent data)
        {
            if (GettingExistingRallies)
            {
                // During a replay the ID is only recorded; HandlePreviousEvents creates the rally
                // later unless a destroy for the same ID was also buffered.
                existingRalliesCreated.Add(data.MarchID);
                return;
            }

            GetOrCreateRally(data.MarchID);
            // The notice is shown only when the march is not in the player's own march cache, so
            // the player's own rallies do not announce themselves.
            if (MyMarchesCache.Current.GetMarchWithId(data.MarchID) == null) {
                DialogUtils.CreateCookie(LocalizationService.Current.Get("TILE_RALLY"), LocalizationService.Current.Get("RALLY_CREATED"), DialogUtils.CookieType.MED, rallyIconPng);
            }
        }

        private void RallyFeed_RallyEngageEventReceived(object sender, RallyEngageEvent data)
        {
            // Engage events that arrive during a replay are dropped, not buffered; replayed
            // rallies are marked Dirty on creation, so their data is fetched anyway.
            if (GettingExistingRallies)
            {
                return;
            }

            // Creates the rally if no create event was seen for it, then flags it for a data
            // refresh.
            Rally givenRally = GetOrCreateRally(data.MarchID);
            givenRally.Dirty = true;

        }

        /// <summary>
        /// Join and leave events only flag a rally that is already known; unknown IDs are ignored
        /// and nothing is buffered during a replay.
        /// </summary>
        private void RallyFeed_RallyJoinEventReceived(object sender, RallyJoinEvent data)
        {
            Rally givenRally = GetRally(data.MarchID);
            if (givenRally != null)
            {
                givenRally.Dirty = true;
            }
        }

        private void RallyFeed_RallyLeaveEventReceived(object sender, RallyLeaveEvent data)
        {
            Rally givenRally = GetRally(data.MarchID);
            if (givenRally != null)
            {
                givenRally.Dirty = true;
            }
        }

        private void RallyFeed_RallyDestroyEventReceived(object sender, RallyDestroyEvent data)
        {

            if (GettingExistingRallies)
            {
                // Buffered so that HandlePreviousEvents can cancel a matching buffered create and
                // remove any existing rally.
                existingRalliesDestroyed.Add(data.MarchID);
                return;
            }

            Rally rally = GetRally(data.MarchID);
            if (rally != null)
            {
                if (ActiveRallies.Remove(rally))
                {
                    ActiveRallyCount--;
                }
            }

            // Raised even when no rally with that ID was found, in which case the argument is the
            // null result of the lookup.
            if (RallyDestroyed != null)
            {
                RallyDestroyed(rally);
            }
        }

        /// <summary>
        /// Looking up before adding means a repeated create or engage for one ID never adds a
        /// second entry or bumps the count twice.
        /// </summary>
        private Rally GetOrCreateRally(long rallyID)
        {
            Rally newRally = GetRally(rallyID);

            if (newRally != null)
            {
                return newRally;
            }

            newRally = new Rally(rallyID);
            ActiveRallies.Add(newRally);
            ActiveRallyCount++;
            return newRally;
        }

        /// <summary>
        /// Returns true if at least one refresh was started; it does not wait for any of them to
        /// finish.
        /// </summary>
        public bool UpdateAllDirtyRallies()
        {
            bool updatingDirtyRallies = false;
            foreach (Rally currentRally in ActiveRallies)
            {
                if (currentRally.Dirty)
                {
                    updatingDirtyRallies = true;
                    GetRallyDataDeferred(currentRally);
                }
            }
            return updatingDirtyRallies;

        }
        
        public void UpdateIfVisible(Rally rally)
        {
            // Refreshes only while the active-rally panel is on top of the panel stack; otherwise
            // the call does nothing.
            if (PanelViewService.Current.PanelViewStack.CurrentPanelType == PanelType.ActiveRally)
            {
                GetRallyDataDeferred(rally);
            }
        }

        private void RallyFeed_GetEventStatus(bool status)
        {
            GettingExistingRallies = status;
        }

        public void Update(object sender, EventArgs args)
        {
            // Throttle: calls at 0.0 s, 0.4 s and 1.1 s run only the first and the third.
            if ((DateTimeService.Current.UtcNow - lastUpdate).TotalSeconds < 1)
                return;

            lastUpdate = DateTimeService.Current.UtcNow;

            foreach (Rally cRally in ActiveRallies)
            {
                // Rallies whose OwnerMarch has not been filled in yet by a march response are
                // skipped.
                if (cRally.OwnerMarch != null)
                {
                    cRally.UpdateTime();
                }
            }
        }

        private IPromise GetRallyDataDeferred(Rally requestingRally)
        {
            // Cleared before the request is sent, so a join or leave that arrives while it is in
            // flight marks the rally Dirty again for a later refresh.
            requestingRally.Dirty = false;

            long myMarchID = requestingRally.OwnerMarchID;
            MarchServiceClient.GetMarchRequest request = new MarchServiceClient.GetMarchRequest();
            request.marchId = myMarchID;

            return marchService.GetRallyDeferred(request)
                .Then(scheduler, response =>
                {
                    requestingRally.UpdateWithMarchResponse(response);
                })
                .Catch(exc =>
                {
                    log.Error("{0}", exc);

                    // A rally whose data cannot be fetched is dropped from the list, with the
                    // count kept in step.
                    if (ActiveRallies.Remove(requestingRally))
                    {
                        ActiveRallyCount--;
                    }

                }).Always(exc =>
                {
                    // Removing before adding keeps Update from being registered more than once
                    // across many completions, and leaves it unregistered once the list is empty.
                    scheduler.Update -= Update;
                    if (ActiveRallies.Count > 0)
                        scheduler.Update += Update;
                    if (RalliesUpdated != null)
                    {
                        RalliesUpdated();
                    }
                });
        }
    }
} 
