/*
 * Keeps a client-side list of marches heading toward the player's home and drives an on-screen
 * alert from it: a show flag, a colour and a one-off notification cookie. Marches arrive from a
 * server fetch at start-up and on resync, and from live feed events. Each one is sorted into one
 * of four kinds by its march type and paired with a one-march response whose end time is a fixed
 * number of seconds ahead. CheckIncomingMarchType must run on the Unity thread. It prunes expired
 * entries, picks the highest-priority kind still present, and hooks the scheduler's per-frame
 * update so it runs again once that kind's latest end time passes. A change of home location
 * empties every list.
 */
using Turbine;
namespace GameClient
{
    using GameShared;
    using GameShared.Map;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Turbine.ComponentModel;
    using Turbine.Logging;
    using Turbine.Threading.Deferrable;
    using Turbine.Threading.Tasks;
    using UnityEngine;

    [Turbine.ComponentModel.Service]
    public class IncomingMarchesCache : NotificationObject, IResyncable
    {
        /// <summary>
        /// TrackIncomingMarch uses these four arrays both to reject unknown types and to choose a
        /// list. A type found in none of them is logged and dropped.
        /// </summary>
        private static readonly string[] ScoutMarchTypes = new string[] { "scout" };
        private static readonly string[] AttackMarchTypes = new string[] { "player-combat", "sop-attack", "sop-occupy" };
        private static readonly string[] ReinforceMarchTypes = new string[] { "reinforce" };
        private static readonly string[] RallyMarchTypes = new string[] { "join-rally", "rally" };

        /// <summary>
        /// CheckIncomingMarchType compares IncomingMarchUIColor against these colours to tell
        /// whether the kind on display has changed, which decides whether a new cookie is shown.
        /// </summary>
        private static readonly Color ScoutColor = new Color(0.75f, 0.75f, 0.75f);
        private static readonly Color AttackColor = new Color(0.5f, 0.1f, 0.0f);
        private static readonly Color ReinforcementColor = new Color(0.1f, 0.1f, 0.5f);
        private static readonly Color RallyColor = new Color(0.1f, 0.5f, 0.1f);

        // COOKIES ARE ONLY SHOWN FOR OWN PLAYER
        private const string EnemyCookieTitle = "INCOMING_ENEMY_MARCH_TITLE";
        /// <summary>
        /// Attacks and scouts get the enemy title; reinforcements and rallies get the allied title.
        /// </summary>
        private const string AlliedCookieTitle = "INCOMING_ALLIED_MARCH_TITLE";

        /// <summary>
        /// Seconds each tracked march stays alive. Its end time is set to now plus this value when
        /// it is tracked, and again by SetToMinimumTime before initialization.
        /// </summary>
        private const int FlashDurationSeconds = 10;

        private Turbine.Logging.ILogger log;

        //depedency injections
        private Turbine.Threading.Tasks.IUnityTaskScheduler scheduler;
        private ScoutingServiceClient.ScoutingService scoutingService;
        private PlayerModel playerModel;

        // track incoming marches
        private bool initialized;
        /// <summary>
        /// Time after which the per-frame hook reruns CheckIncomingMarchType. It holds the latest
        /// end time in whichever list currently decides the alert.
        /// </summary>
        private DateTime incomingCheckTime;
        /// <summary>
        /// Last known home rectangle, compared on every home-info update to detect a move.
        /// </summary>
        private GameShared.Map.MapRect playerLocation;
        /// <summary>
        /// Each entry pairs the announcing event with a response holding exactly one march, whose
        /// clientNextStateChange is the entry's end time. Entries leave the lists only through
        /// expiry pruning or a full clear.
        /// </summary>
        private List<KeyValuePair<IncomingMarchEvent, MarchServiceClient.GetMarchResponse>> incomingScouts = new List<KeyValuePair<IncomingMarchEvent, MarchServiceClient.GetMarchResponse>>();
        private List<KeyValuePair<IncomingMarchEvent, MarchServiceClient.GetMarchResponse>> incomingAttacks = new List<KeyValuePair<IncomingMarchEvent, MarchServiceClient.GetMarchResponse>>();
        private List<KeyValuePair<IncomingMarchEvent, MarchServiceClient.GetMarchResponse>> incomingReinforcements = new List<KeyValuePair<IncomingMarchEvent, MarchServiceClient.GetMarchResponse>>();
        private List<KeyValuePair<IncomingMarchEvent, MarchServiceClient.GetMarchResponse>> incomingRallies = new List<KeyValuePair<IncomingMarchEvent, MarchServiceClient.GetMarchResponse>>();

        /// <summary>
        /// Both alert properties raise change notifications through SetProperty, so bound UI
        /// follows them.
        /// </summary>
        private bool showIncomingMarchUI;
        private Color incomingMarchUIColor;

        public IncomingMarchesCache(Turbine.Threading.Tasks.IUnityTaskScheduler scheduler, ScoutingServiceClient.ScoutingService scoutingService, PlayerModel playerModel)
        {
            this.log = LogManager.GetLogger<IncomingMarchesCache>();

            // track dependencies
            this.scheduler = scheduler;
            this.scoutingService = scoutingService;
            this.playerModel = playerModel;
        }

        public static IncomingMarchesCache Current
        {
            get
            {
                return Turbine.ServiceProvider.Current.GetRequiredService<IncomingMarchesCache>();
            }
        }

        public bool ShowIncomingMarchUI
        {
            get
            {
                return this.showIncomingMarchUI;
            }
            set
            {
                this.SetProperty(ref this.showIncomingMarchUI, value);
            }
        }

        public Color IncomingMarchUIColor
        {
            get
            {
                return this.incomingMarchUIColor;
            }
            set
            {
                this.SetProperty(ref this.incomingMarchUIColor, value);
            }
        }

        /// <summary>
        /// Subscribes to feed events, records the home location once it is known, then fetches the
        /// server's incoming marches and runs the first check on the Unity scheduler.
        /// </summary>
        public IPromise InitializeDeferred()
        {
            // When the switch is off, nothing subscribes and initialized stays false, so Resync
            // does nothing either.
            if (!RipcordModel.Current.IsRipcordEnabledForCurrentEnvironment("ripcord_IncomingMarches"))
            {
                return Promise.Success;
            }
            this.log.Trace("Initializing update and listening for IncomingMarchEvents");
            RoninFeedService.Current.AddListener<PlayerFeed, IncomingMarchEvent>(this.IncomingMarchAnnounced);
            // The location and home-update subscription wait for the home promise; the fetch below
            // does not wait for it.
            this.playerModel.PlayerHomePromise.Then(delegate
            {
                this.playerLocation = this.playerModel.MapHome.location;
                this.playerModel.HomeInfoUpdatedEvent += this.PlayerModel_HomeInfoUpdatedEvent;
            });
            return this.GetIncomingMarchesDeferred()
                .Then(this.scheduler, delegate
                {
                    // While a feedback panel is open, the first check and any cookie it shows are
                    // postponed until the stack reports no panel.
                    if (PanelViewService.Current.FeedbackStack.CurrentPanelType != PanelType.NONE)
                    {
                        PanelViewService.Current.FeedbackStack.PropertyChanged += this.FeedbackStack_PropertyChanged;
                    }
                    else
                    {
                        this.CheckIncomingMarchType();
                        // Only after this does CheckIncomingMarchType stop resetting end times,
                        // and only after this does Resync fetch.
                        this.initialized = true;
                    }
                })
                .Catch(delegate (Exception ex)
                {
                    // Fetch failures are logged here; initialized stays false, so later Resync
                    // calls do not fetch.
                    this.log.Error("Caught exception when getting incoming marches: {0}", new object[] { ex });
                });
        }

        /// <summary>
        /// Hides the alert, but leaves the per-frame hook and incomingCheckTime in place. The next
        /// due check finds empty lists and unhooks.
        /// </summary>
        private void ClearIncomingMarches()
        {
            this.incomingScouts.Clear();
            this.incomingAttacks.Clear();
            this.incomingReinforcements.Clear();
            this.incomingRallies.Clear();
            this.ShowIncomingMarchUI = false;
        }

        private IPromise GetIncomingMarchesDeferred()
        {
            // The lists are cleared before the switch is tested, so a resync with the switch off
            // still empties them.
            this.ClearIncomingMarches();
            if (!RipcordModel.Current.IsRipcordEnabledForCurrentEnvironment("ripcord_IncomingMarches"))
            {
                return Promise.Success;
            }
            this.log.Trace("Getting incoming marches...");
            // The continuation runs on the Unity scheduler, so tracking from the fetch happens on
            // the main thread.
            return this.scoutingService.GetIncomingMarchesDeferred().Then(this.scheduler, delegate (ScoutingServiceClient.GetIncomingMarchesResponse response)
            {
                if (response.Marches == null || response.Marches.Count == 0)
                {
                    this.log.Trace("No incoming marches found");
                    return;
                }
                
                this.log.Trace("Fetched incoming marches, found {0}", new object[] { response.Marches.Count });
                // Each march is converted on its own. An exception from one is logged with its
                // march type and the loop moves on to the rest.
                for (int i = 0; i < response.Marches.Count; i++)
                {
                    try
                    {
                        ScoutingServiceClient.IncomingMarch march = response.Marches[i];
                        
                        IncomingMarchEvent marchEvent = new IncomingMarchEvent(march, response.Metadata);
                        this.TrackIncomingMarch(marchEvent);
                    }
                    catch (Exception ex)
                    {
                        this.log.Error("Caught an exception while trying to parse march of type {0}: {1}", new object[] { response.Marches[i].MarchType, ex } );
                    }
                }
            });
        }

        /// <summary>
        /// Fires on any feedback-stack property change but acts only once no panel is shown. It
        /// then unsubscribes itself, so the deferred first check runs once.
        /// </summary>
        private void FeedbackStack_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (PanelViewService.Current.FeedbackStack.CurrentPanelType == PanelType.NONE)
            {
                PanelViewService.Current.FeedbackStack.PropertyChanged -= this.FeedbackStack_PropertyChanged;
                this.CheckIncomingMarchType();
                this.initialized = true;
            }
        }

        /// <summary>
        /// Hooked only while some list is non-empty. It compares times every frame and reruns the
        /// check once now passes incomingCheckTime.
        /// </summary>
        public void UnityTaskScheduler_Update(object sender, EventArgs args)
        {
            DateTime now = DateTimeService.Current.UtcNow;
            if (now > this.incomingCheckTime)
            {
                CheckIncomingMarchType();
            }
        }

        /// <summary>
        /// Only a real move clears the lists; an update that leaves the location equal does
        /// nothing.
        /// </summary>
        private void PlayerModel_HomeInfoUpdatedEvent(object sender, EventArgs e)
        {
            if (this.playerModel.MapHome.location != this.playerLocation)
            {
                this.playerLocation = this.playerModel.MapHome.location;
                this.log.Trace("Player location changed to {0}.  Clearing all incoming marches", new object[] { this.playerLocation });
                this.ClearIncomingMarches();
            }
        }

        /// <summary>
        /// Live events are tracked and checked at once. Before initialization, that check also
        /// resets every tracked end time to now plus FlashDurationSeconds.
        /// </summary>
        private void IncomingMarchAnnounced(object sender, IncomingMarchEvent e)
        {
            this.TrackIncomingMarch(e);
            this.CheckIncomingMarchType();
        }

        /// <summary>
        /// Builds a one-march response for the event and appends it to the list for its kind. The
        /// event's own march data is not copied into that response.
        /// </summary>
        private void TrackIncomingMarch(IncomingMarchEvent e)
        {      
            this.log.Info("Received incoming march event {0}", new object[] { e });

            if (Array.IndexOf(ScoutMarchTypes, e.MarchType) == -1 && Array.IndexOf(AttackMarchTypes, e.MarchType) == -1 && Array.IndexOf(ReinforceMarchTypes, e.MarchType) == -1 && Array.IndexOf(RallyMarchTypes, e.MarchType) == -1)
            {
                this.log.Warn("Unknown incoming march type {0}", new object[] { e.MarchType });
                return;
            }
            // Example: an event tracked at time t gets the end time t+10s.
            DateTime iconDisplayEndTime = DateTimeService.Current.UtcNow.AddSeconds(FlashDurationSeconds);

            // Fixed march JSON in which only next_state_change varies per event.
            string marches = "{\n  \"id\": \"1\",\n  \"state\": \"MARCHING\",\n  \"created\": \"2016-05-31T21:09:39.538207Z\",\n  \"last_state_change\": \"2016-05-31T21:09:39.538207Z\",\n  \"next_state_change\": \"NEXT_STATE_CHANGE\",\n  \"owner_id\": \"80db72c5-704e-465c-88c8-73547a1e21f5\",\n  \"owner_type\": \"player\",\n  \"speed\": 1.5,\n  \"march_type\": \"combat\",\n  \"map_id\": \"1\",\n  \"origin_node_id\": \"1\",\n  \"origin\": {\n        \"x\": 0,\n    \"y\": 0,\n    \"width\": 2,\n    \"height\": 2\n  },\n  \"destination_node_id\": \"2\",\n  \"destination\": {\n        \"x\": 1,\n    \"y\": 1,\n    \"width\": 1,\n    \"height\": 1\n  },\n  \"bag_type\": \"troop_march1\",\n  \"rally_march_id\": \"2\",\n  \"max_rally_slots\": 0,\n  \"used_rally_slots\": 0\n}";
            // The "o" format gives the round-trip ISO 8601 text that the JSON deserializer reads
            // back as a date.
            marches = marches.Replace("NEXT_STATE_CHANGE", iconDisplayEndTime.ToString("o")); // ISO8601 date format
            // Wrapped in a response with a single march, because FindEndTime and
            // IsIncomingMarchExpired loop over response.marches.
            MarchServiceClient.GetMarchResponse response = new MarchServiceClient.GetMarchResponse();
            response.marches = new List<GameShared.Map.MarchResponseObject>();
            response.marches.Add(JsonConvert.DeserializeObject<GameShared.Map.MarchResponseObject>(marches));

            // The first matching array wins; the arrays as written share no types.
            if (Array.IndexOf(ScoutMarchTypes, e.MarchType) != -1)
            {
                this.incomingScouts.Add(new KeyValuePair<IncomingMarchEvent, MarchServiceClient.GetMarchResponse>(e, response));
            }
            else if (Array.IndexOf(AttackMarchTypes, e.MarchType) != -1)
            {
                this.incomingAttacks.Add(new KeyValuePair<IncomingMarchEvent, MarchServiceClient.GetMarchResponse>(e, response));
            }
            else if (Array.IndexOf(ReinforceMarchTypes, e.MarchType) != -1)
            {
                this.incomingReinforcements.Add(new KeyValuePair<IncomingMarchEvent, MarchServiceClient.GetMarchResponse>(e, response));
            }
            else if (Array.IndexOf(RallyMarchTypes, e.MarchType) != -1)
            {
                this.incomingRallies.Add(new KeyValuePair<IncomingMarchEvent, MarchServiceClient.GetMarchResponse>(e, response));
            }
        }
        
        /// <summary>
        /// Recomputes the alert from the four lists. It unhooks, prunes, then either hides the
        /// alert or shows the top kind, schedules the next check and hooks again.
        /// </summary>
        private void CheckIncomingMarchType()
        {
            Turbine.Guard.State.IsTrue(this.scheduler.IsUnityThread, "CheckIncomingMarchType must be called on the main thread in order to display cookies correctly");

            // Unhooking first means the re-hook below never adds a second handler. Early-returning
            // paths leave it unhooked.
            this.scheduler.Update -= this.UnityTaskScheduler_Update;
            
            // if not initialized yet, set all the times to 10 secs for in-app ones since we don't yet know when they ended
            if (!this.initialized)
            {
                this.SetToMinimumTime(this.incomingAttacks);
                this.SetToMinimumTime(this.incomingScouts);
                this.SetToMinimumTime(this.incomingReinforcements);
                this.SetToMinimumTime(this.incomingRallies);
            }

            // keep going if there are more marches
            this.incomingAttacks.RemoveAll(this.IsIncomingMarchExpired);
            this.log.Trace("{0} incoming marches left", new object[] { this.incomingAttacks.Count });
            this.incomingScouts.RemoveAll(this.IsIncomingMarchExpired);
            this.log.Trace("{0} incoming scouts left", new object[] { this.incomingScouts.Count });
            this.incomingReinforcements.RemoveAll(this.IsIncomingMarchExpired);
            this.log.Trace("{0} incoming reinforcements left", new object[] { this.incomingReinforcements.Count });
            this.incomingRallies.RemoveAll(this.IsIncomingMarchExpired);
            this.log.Trace("{0} incoming rallies left", new object[] { this.incomingRallies.Count });

            // With nothing left, the alert is hidden and stays unhooked until a new event, a
            // resync or initialization runs the check again.
            if (this.incomingAttacks.Count == 0 && this.incomingScouts.Count == 0 && this.incomingReinforcements.Count == 0 && this.incomingRallies.Count == 0)
            {
                this.ShowIncomingMarchUI = false;
                return;
            }

            // Captured before the flag is set, so the branches can tell an alert that was just
            // turned on from one already showing.
            bool wasEnabled = this.ShowIncomingMarchUI;
            this.ShowIncomingMarchUI = true;

            this.scheduler.Update += this.UnityTaskScheduler_Update;
            // Priority is attacks, then scouts, then reinforcements, then rallies. Example: an
            // attack ends at t+10 and a scout at t+30, so the check is at t+10. Then the attack is
            // pruned, the scout becomes top, the colour changes, a scout cookie appears, and the
            // next check is at t+30.
            if (this.incomingAttacks.Count > 0)
            {
                this.incomingCheckTime = this.FindEndTime(this.incomingAttacks);
                // A cookie is shown only when the alert was hidden or the colour differs. A second
                // attack while the attack alert is up only moves the check time later.
                if (!wasEnabled || this.IncomingMarchUIColor != AttackColor)
                {
                    this.IncomingMarchUIColor = AttackColor;
                    DialogUtils.CreateCookie(LocalizationService.Current.Get(EnemyCookieTitle, true), LocalizationService.Current.Get("INCOMING_ATTACK", true), DialogUtils.CookieType.SLOW, string.Empty);
                }
            }
            else if (this.incomingScouts.Count > 0)
            {
                this.incomingCheckTime = this.FindEndTime(this.incomingScouts);
                if (!wasEnabled || this.IncomingMarchUIColor != ScoutColor)
                {
                    this.IncomingMarchUIColor = ScoutColor;
                    DialogUtils.CreateCookie(LocalizationService.Current.Get(EnemyCookieTitle, true), LocalizationService.Current.Get("INCOMING_SCOUT", true), DialogUtils.CookieType.SLOW, string.Empty);
                }
            }
            else if (this.incomingReinforcements.Count > 0)
            {
                this.incomingCheckTime = this.FindEndTime(this.incomingReinforcements);
                if (!wasEnabled || this.IncomingMarchUIColor != ReinforcementColor)
                {
                    this.IncomingMarchUIColor = ReinforcementColor;
                    DialogUtils.CreateCookie(LocalizationService.Current.Get(AlliedCookieTitle, true), LocalizationService.Current.Get("INCOMING_REINFORCEMENT", true), DialogUtils.CookieType.SLOW, string.Empty);
                }
            }
            else
            {
                // Reached only when rallies is non-empty, since the all-empty case already
                // returned.
                this.incomingCheckTime = this.FindEndTime(this.incomingRallies);
                if (!wasEnabled || this.IncomingMarchUIColor != RallyColor)
                {
                    this.IncomingMarchUIColor = RallyColor;
                    DialogUtils.CreateCookie(LocalizationService.Current.Get(AlliedCookieTitle, true), LocalizationService.Current.Get("INCOMING_RALLY", true), DialogUtils.CookieType.SLOW, string.Empty);
                }
            }
            this.log.Info("Next incoming march check at {0}", new object[] { this.incomingCheckTime });
        }

        /// <summary>
        /// Returns the latest clientNextStateChange across all entries in the list. For an empty
        /// list it returns default(DateTime), but the callers here pass only non-empty lists.
        /// </summary>
        private DateTime FindEndTime(List<KeyValuePair<IncomingMarchEvent, MarchServiceClient.GetMarchResponse>> marches)
        {
            DateTime latestEndTime = new DateTime();
            for (int m = 0; m < marches.Count; m++)
            {
                KeyValuePair<IncomingMarchEvent, MarchServiceClient.GetMarchResponse> matechCacheData = marches[m];
                for (int i = 0; i < matechCacheData.Value.marches.Count; i++)
                {
                    MarchResponseObject value = matechCacheData.Value.marches[i];
                    DateTime time = value.clientNextStateChange;
                    if (time > latestEndTime)
                    {
                        latestEndTime = time;
                    }
                }
            }
            return latestEndTime;
        }

        /// <summary>
        /// An entry counts as expired only when every one of its marches ends before now; a single
        /// time at or after now keeps it. Example: end times t+3 and t+8, checked at t+5, give
        /// false. An empty march list counts as expired.
        /// </summary>
        private bool IsIncomingMarchExpired(KeyValuePair<IncomingMarchEvent, MarchServiceClient.GetMarchResponse> marches)
        {
            DateTime currentTime = DateTimeService.Current.UtcNow;
            this.log.Trace("Checking {0} marches for expiration.  Current time: {1}", new object[] { marches.Value.marches.Count, currentTime });
            for (int i = 0; i < marches.Value.marches.Count; i++)
            {
                MarchResponseObject value = marches.Value.marches[i];
                this.log.Trace("Checking march {0} expires at {1}", new object[] { i, value.clientNextStateChange });
                if (value.clientNextStateChange >= currentTime)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Overwrites every march's end time with now plus FlashDurationSeconds, in place. This can
        /// move a time later or earlier.
        /// </summary>
        private void SetToMinimumTime(List<KeyValuePair<IncomingMarchEvent, MarchServiceClient.GetMarchResponse>> marchList)
        {
            DateTime minEndTime = DateTimeService.Current.UtcNow.AddSeconds(FlashDurationSeconds);
            for (int e = 0; e < marchList.Count; e++)
            {
                MarchServiceClient.GetMarchResponse marches = marchList[e].Value;
                for (int i = 0; i < marches.marches.Count; i++)
                {
                    MarchResponseObject value = marches.marches[i];

                    value.clientNextStateChange = minEndTime;
                    this.log.Trace("Setting march of type {0} to next state change {1}", new object[] { marchList[e].Key.MarchType, minEndTime });
                }
            }
        }

        public ResyncImportanceType ResyncImportance
        {
            get { return ResyncImportanceType.NonCritical; }
        }

        /// <summary>
        /// Before initialization this returns success without fetching. After it, the lists are
        /// refetched (and cleared first), then CheckIncomingMarchType runs. That method asserts it
        /// is on the Unity thread.
        /// </summary>
        public IPromise Resync(ResyncReason reason)
        {
            if (!this.initialized)
            {
                return Promise.Success;
            }
            return this.GetIncomingMarchesDeferred().Then(delegate
            {
                this.CheckIncomingMarchType();
            });
        }
    }
}
