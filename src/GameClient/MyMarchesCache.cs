/*
 * Keeps the player's list of active marches in step with the march service and exposes it, its
 * first entry, the busy-march count and the march limit as change-notifying properties for UI
 * bindings. Initialize must run first: it hooks the per-frame Update, the feed's march-changed
 * message, the driven march-slot property and the attack check in ArmyModel. Each refresh goes
 * through GetMyMarchesDeferred, then OnCacheMarchesSuccess, then FilterActive, which drops
 * CREATING and COMPLETE marches, recounts, expires the army bag cache when marches left and
 * schedules the next refresh. Update starts a refresh once the earliest scheduled state change has
 * passed. Resync and recall also refetch the list.
 */
using System;
using System.Linq;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using GameShared;
using GameShared.Combat;
using GameShared.Map;
using ServiceClients;
using MarchServiceClient;
using FeedServiceClient;

namespace GameClient
{
    [Turbine.ComponentModel.ServiceAttribute()]
    public class MyMarchesCache : NotificationObject, IInitializeService, IResyncable
    {
        const string MAXMARCHPROPERTYNAME = "driven_MarchSlots";
        /// <summary>
        /// Built once from the property name; Initialize looks up its PropertyModel entry to keep
        /// MarchesMax current.
        /// </summary>
        static readonly DataID maxMarchDID = DataID.GetOrCreate(MAXMARCHPROPERTYNAME);
        /// <summary>
        /// Cached copy of MyActiveMarches[0], or null when the list is empty; it is recomputed
        /// after each replacement, add or removal so bindings receive a change notice.
        /// </summary>
        GameShared.Map.MarchResponseObject firstActiveMarch = null;
        ILogger Log;
        bool waitingForCallback = false; //this is used so we aren't sending two requests to the server at once and messing up our data
        IUnityTaskScheduler scheduler;
        NotifyList<GameShared.Map.MarchResponseObject> myActiveMarches;
        /// <summary>
        /// Marches still CREATING plus those left active after FilterActive removes CREATING and
        /// COMPLETE ones.
        /// </summary>
        int marchesOutAndCreating = 0;
        PropertyModelEntry drivenMaxMarchesProperty;
        int marchesMax;
        public Action OnMarchesUpdated;

        /// <summary>
        /// Server-clock time at which Update next refreshes, with MaxValue meaning no refresh is
        /// scheduled. CalculateNextUpdate only ever lowers it, so Update resets it to MaxValue
        /// before each request.
        /// </summary>
        public DateTime nextUpdateTime = DateTime.MaxValue;
        /// <summary>
        /// List as it was before the last server response replaced it; FilterActive compares
        /// against it to find marches that disappeared.
        /// </summary>
        private NotifyList<GameShared.Map.MarchResponseObject> myPreviousMarches;
        /// <summary>
        /// Added to nextUpdateTime before refreshing: a change due at 12:00:00.000 is fetched no
        /// earlier than 12:00:00.200 by DateTimeService time.
        /// </summary>
        private TimeSpan serverSyncAdjustment = System.TimeSpan.FromSeconds(0.2);
        /// <summary>
        /// Local time of the last refresh request; Update waits at least 3 seconds after it.
        /// </summary>
        DateTime lastUpdate = DateTime.MinValue;

        PropertyModel propertyModel;
        ArmyModel armyModel;
        IMarchService marchService;
        InventoryCache inventoryCache;
        PanelViewService panelViewService;
        CameraCollectionService cameraCollectionService;

        public MyMarchesCache(PropertyModel propertyModel, ArmyModel armyModel, IMarchService marchService, InventoryCache inventoryCache, PanelViewService panelViewService, CameraCollectionService cameraCollectionService, IUnityTaskScheduler unityTaskScheduler, ILogManager logManager)
        {
            this.propertyModel = propertyModel;
            this.armyModel = armyModel;
            this.marchService = marchService;
            this.inventoryCache = inventoryCache;
            this.panelViewService = panelViewService;
            this.cameraCollectionService = cameraCollectionService;
            this.scheduler = unityTaskScheduler;
            Log = logManager.GetLogger<MyMarchesCache>();
        }

        public static MyMarchesCache Current
        {
            get
            {
                return ServiceProvider.Current.GetService<MyMarchesCache>();
            }
        }

        public GameShared.Map.MarchResponseObject FirstActiveMarch
        {
            get { return firstActiveMarch; }
            set { SetProperty(ref firstActiveMarch, value, "FirstActiveMarch"); }
        }

        private void UpdateFirstActiveMarch()
        {
            FirstActiveMarch = null;
            if (MyActiveMarches.Count > 0)
                FirstActiveMarch = MyActiveMarches[0];
        }

        /// <summary>
        /// The getter creates an empty list on first read, so it never returns null. The setter
        /// replaces the whole list and then recomputes FirstActiveMarch.
        /// </summary>
        public NotifyList<GameShared.Map.MarchResponseObject> MyActiveMarches
        {
            get
            {
                if (null == myActiveMarches)
                    myActiveMarches = new NotifyList<GameShared.Map.MarchResponseObject>();
                return myActiveMarches;
            }
            set
            {
                SetProperty(ref myActiveMarches, value, "MyActiveMarches");
                UpdateFirstActiveMarch();
            }
        }

        public int MarchesOutAndCreating
        {
            get { return marchesOutAndCreating; }
            set { SetProperty(ref marchesOutAndCreating, value, "MarchesOutAndCreating"); }
        }

        public int MarchesMax
        {
            get { return marchesMax; }
            set
            {
                // Listeners are told only when SetProperty reports that the limit actually
                // changed.
                if (SetProperty(ref marchesMax, value, "MarchesMax") && null != OnMarchesUpdated)
                    OnMarchesUpdated();
            }
        }

        /// <summary>
        /// The direct call to MaxMarches_PropertyChanged seeds MarchesMax with the current value,
        /// because the event only reports later changes.
        /// </summary>
        public void Initialize()
        {
            scheduler.Update += Update;
            RoninFeedService.Current.AddListener<PlayerFeed, MarchChanged>(PlayerFeed_MarchChanged);
            drivenMaxMarchesProperty = propertyModel.GetPropertyModelEntry(maxMarchDID);
            drivenMaxMarchesProperty.PropertyChanged += MaxMarches_PropertyChanged;
            MaxMarches_PropertyChanged(this, null);
            armyModel.RegisterCanAttackPromise(CanAttackPromise);
        }

        /// <summary>
        /// Pulls the next refresh forward to now. Update still applies its 3-second throttle and
        /// the 0.2-second adjustment. With no active marches, nothing is scheduled.
        /// </summary>
        void PlayerFeed_MarchChanged(object sender, MarchChanged e)
        {
            //Don't update if there are no marches
            if (MyActiveMarches.Count > 0) nextUpdateTime = DateTimeService.Current.UtcNow;
        }

        void MaxMarches_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            MarchesMax = (int)drivenMaxMarchesProperty.PropertyValue;
        }

        /// <summary>
        /// Registered with ArmyModel and settled at once: it fails with LimitReached when
        /// AtMaxMarchCount is true and succeeds otherwise. marchType plays no part in the result.
        /// </summary>
        IPromise CanAttackPromise(string marchType)
        {
            Deferred deferral = new Deferred();
            if (AtMaxMarchCount())
            {
                deferral.Fail(new GameException<AttackError>(AttackError.LimitReached));
            }
            else
            {
                deferral.Succeed();
            }

            return deferral.Promise;
        }

        /// <summary>
        /// Requests every march the player owns and chains the success and failure handlers through
        /// the Unity scheduler. The returned promise is what Update, Resync and GoHomeMarch build
        /// on.
        /// </summary>
        public IPromise<MarchCollectionResponse> GetMyMarchesDeferred()
        {
            GetMarchByOwnerRequest request = new GetMarchByOwnerRequest();
            return marchService.GetMarchByOwnerDeferred(request)
                .Then(scheduler, OnCacheMarchesSuccess, OnCacheMarchesFailed);
        }

        /// <summary>
        /// Linear search by id that returns null when no march matches.
        /// </summary>
        public GameShared.Map.MarchResponseObject GetMarchWithId(long id)
        {
            for (int i = 0; i < myActiveMarches.Count; i++)
            {
                if (myActiveMarches[i].id == id) return myActiveMarches[i];
            }
            return null;
        }

        /// <summary>
        /// Keeps the old list as the previous snapshot and installs the response sorted by
        /// ascending id, so the lowest id becomes FirstActiveMarch. It then filters the list and
        /// notifies listeners.
        /// </summary>
        void OnCacheMarchesSuccess(MarchCollectionResponse myMarches)
        {
            myPreviousMarches = MyActiveMarches;
            MyActiveMarches = new NotifyList<GameShared.Map.MarchResponseObject>(myMarches.marches.OrderBy(x => x.id));
            FilterActive();
            if (null != OnMarchesUpdated)
                OnMarchesUpdated();
        }

        /// <summary>
        /// A failure is only logged and the current list stays as it is.
        /// </summary>
        void OnCacheMarchesFailed(Exception ex)
        {
            Log.Warn("Error Caching Marches: {0}", ex);
        }

        /// <summary>
        /// A locally added march goes through the same filtering as a server response, so counts,
        /// scheduling and listeners stay consistent.
        /// </summary>
        public void AddMarch(GameShared.Map.MarchResponseObject march)
        {
            MyActiveMarches.Add(march);
            UpdateFirstActiveMarch();
            FilterActive();
            if (null != OnMarchesUpdated)
                OnMarchesUpdated();
        }

        public void FilterActive()
        {
            bool removedAMarch = false;
            int creatingMarches = 0;
            // Walks backwards so RemoveAt does not shift entries that have not been visited yet.
            for (int i = MyActiveMarches.Count - 1; i >= 0; i--)
            {
                if (MyActiveMarches[i].state == "CREATING")
                {
                    creatingMarches++;
                    Remove(i);
                }
                else if (MyActiveMarches[i].state == "COMPLETE")
                {
                    Remove(i);
                    removedAMarch = true;
                }
            }

            // Example: four marches, one CREATING, one COMPLETE and two others, leave two in the
            // list, so MarchesOutAndCreating = 1 + 2 = 3.
            creatingMarches += MyActiveMarches.Count;
            MarchesOutAndCreating = creatingMarches;

            // Any march from the previous snapshot that Contains cannot find in the current list
            // counts as removed. One hit is enough to stop the loop.
            if (null != myPreviousMarches)
            foreach (GameShared.Map.MarchResponseObject march in myPreviousMarches)
            {
                if (!MyActiveMarches.Contains(march))
                {
                    removedAMarch = true;
                    break;
                }
            }

            // The army bag cache is expired only when a march completed or dropped out; the next
            // refresh time is recomputed in every case.
            if (removedAMarch) UpdateArmyBag();
            CalculateNextUpdate();
        }

        void Remove(int index)
        {
            MyActiveMarches.RemoveAt(index);
            UpdateFirstActiveMarch();
        }

        public void Update(object sender, EventArgs args)
        {
            if (null == DateTimeService.Current)
                return;
            // Each march's time is updated on every frame, before the throttle check, whether or
            // not a refresh happens.
            for (int i = 0; i < MyActiveMarches.Count; i++ )
            {
                MyActiveMarches[i].UpdateTime();
            }

            // Returns early when less than 3 seconds have passed since the last request or when no
            // refresh is scheduled.
            if ((DateTime.Now - lastUpdate).TotalSeconds < (3) || nextUpdateTime == DateTime.MaxValue)
            {
                return;
            }
            // A refresh needs the server clock past nextUpdateTime plus 0.2 s, a non-default
            // nextUpdateTime and no request already in flight.
            if (DateTimeService.Current.UtcNowTicks >= (nextUpdateTime + serverSyncAdjustment).Ticks && nextUpdateTime.Ticks != 0 && !waitingForCallback)
            {
                try
                {
                    waitingForCallback = true;
                    lastUpdate = DateTime.Now;
                    // Cleared before the request so the CalculateNextUpdate call afterwards starts
                    // from MaxValue rather than from the old value.
                    nextUpdateTime = DateTime.MaxValue;
                    // Always runs after success or failure. After a failure the old marches are
                    // kept, so a past clientNextStateChange schedules another try once the
                    // 3-second throttle allows it.
                    GetMyMarchesDeferred().Always((response, ex) =>
                        {
                            waitingForCallback = false;
                            CalculateNextUpdate();
                        });
                }
                catch(Exception ex)
                {
                    Log.Error("Failed to update my marches cache \n{0}", ex);
                }
            }
        }

        /// <summary>
        /// Only GameException&lt;GetMarchStatus&gt; is handled, and other exceptions are ignored.
        /// At most one march, the one whose id matches the exception's Id, is removed, and the army
        /// bag is expired.
        /// </summary>
        void OnGetMarchFailed(Exception ex)
        {
            GameException<MarchService.GetMarchStatus> exception = ex as GameException<MarchService.GetMarchStatus>;
            if (null == exception) return;

            for (int i = 0; i < MyActiveMarches.Count; i++)
            {
                if (MyActiveMarches[i].id == exception.Id)
                {
                    Remove(i);
                    UpdateArmyBag();
                    break;
                }
            }
        }

        void UpdateArmyBag()
        {
            //Update Bags
            inventoryCache.ExpireBagCache(ReservedDataID.ArmyBag);
        }

        /// <summary>
        /// Lowers nextUpdateTime to the earliest clientNextStateChange among the active marches. It
        /// never raises the value, so a time already earlier than every march is kept.
        /// </summary>
        void CalculateNextUpdate()
        {
            for (int i = 0; i < MyActiveMarches.Count; i++)
            {
                if (MyActiveMarches[i].clientNextStateChange.Ticks < nextUpdateTime.Ticks)
                {
                    nextUpdateTime = MyActiveMarches[i].clientNextStateChange;
                }
            }
        }

        /// <summary>
        /// Compares against the active count, which excludes CREATING marches. Example: with a
        /// limit of 3 and 3 active marches this returns true.
        /// </summary>
        public bool AtMaxMarchCount()
        {
            return MarchesMax <= MyActiveMarches.Count;
        }

        #region GoHomeMarch
        /// <summary>
        /// A null id throws at once. Otherwise the march is recalled, and on success the top panel
        /// is closed and the list refetched.
        /// </summary>
        public void GoHomeMarch(long? marchId)
        {
            if (null != marchId)
            {
                marchService.RecallMarchDeferred(marchId.Value)
                .Then(this.scheduler, () =>
                {
                    PanelViewQueue panelViewQueue = panelViewService.PanelViewQueue;
                    panelViewQueue.ClosePanel();
                    GetMyMarchesDeferred();
                })
                .Catch(ex => { throw new Exception(ex.Message); });
            }
            else
            {
                throw new Exception("Please select a valid March");
            }
        }
        #endregion

        #region ViewMarchOnMap
        /// <summary>
        /// Closes the top panel and returns if there is no active GameCameraDirector. On the combat
        /// map the camera moves straight to the destination; from any other mode the scene
        /// transitions to the combat map with that destination.
        /// </summary>
        void ViewMarchOnMap(MapRect? destination)
        {
            PanelViewQueue panelViewQueue = panelViewService.PanelViewQueue;
            panelViewQueue.ClosePanel();
            GameCameraDirector camera = cameraCollectionService.GetActiveCamera<GameCameraDirector>();
            if (null == camera)
                return;
            CameraTranslationControl control = camera.TranslationControl;
            if (GameModeManager.Current.CurrentMode == eGameMode.CombatMap)
            {
                control.MoveTo(destination);
            }
            else
            {
                SceneTransitionVisualManager.Instance.TransitionScenesDeferred(eGameMode.CombatMap, destination);
            }
        }
        #endregion

        #region IResyncable

        public ResyncImportanceType ResyncImportance
        {
            get { return ResyncImportanceType.Critical; }
        }

        /// <summary>
        /// A resync refetches the whole march list.
        /// </summary>
        public Turbine.Threading.Deferrable.IPromise Resync(ResyncReason reason)
        {
            return GetMyMarchesDeferred().ToTypeless();
        }

        #endregion IResyncable

        #region Bindings
        ICommand findOnMapCommand;
        public ICommand FindOnMapCommand
        {
            get
            {
                if (null == findOnMapCommand)
                {
                    // Created on first read and reused afterwards. An argument that is not a
                    // MapRect reaches ViewMarchOnMap as null.
                    findOnMapCommand = new RelayCommand((arg) =>
                    {
                        ViewMarchOnMap(arg as MapRect?);
                    });
                }
                return findOnMapCommand;
            }
        }

        ICommand goHomeMarchCommand;
        public ICommand GoHomeMarchCommand
        {
            get
            {
                if (goHomeMarchCommand == null)
                {
                    goHomeMarchCommand = new RelayCommand((arg) =>
                    {
                        // An argument that is not a long arrives as null, which makes GoHomeMarch
                        // throw "Please select a valid March".
                        GoHomeMarch(arg as long?);
                    });
                }
                return goHomeMarchCommand;
            }
        }
        #endregion
    }
}
