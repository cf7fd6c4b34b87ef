/*
 * Keeps the client's registry of panel views: a single panel stack, feedback stack, panel queue
 * and notification queue, the panel instances per PanelType, and loaded panel prefabs.
 * GetPanelPrefabDeferred caches finished prefabs and shares fetches still in flight.
 * CreatePanelViewDeferred builds on it to instantiate, parent and register a panel, and it also
 * shares a pending creation. The Get...OrCreate methods reuse a registered instance before
 * creating one. The preload methods walk the static PanelConfigTable: prefabs are fetched one at a
 * time by priority, and flagged panels are instantiated together. Two lazily built commands pop or
 * clear the panel stack and clear the building selection.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

using UnityEngine;
using ILogger = Turbine.Logging.ILogger;

using Turbine;
using Turbine.ComponentModel;
using Turbine.Json;
using Turbine.Logging;
using Turbine.Resources;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

using GameClient;
using GameShared;

namespace GameClient
{
	[Service]
	public class PanelViewService : NotificationObject
	{
		public delegate void PanelStackChanged(PanelViewStack obj);
		public event PanelStackChanged OnPanelViewStackChanged;

		public delegate void PanelQueueChanged(PanelViewQueue obj);
		public event PanelQueueChanged OnPanelViewQueueChanged;

		public delegate void FeedbackStackChanged(FeedbackStack obj);
		public event FeedbackStackChanged OnFeedbackStackChanged;

		private PanelViewStack panelViewStack = null;
		private FeedbackStack feedbackStack = null;
		private PanelViewQueue panelViewQueue = null;
		private NotificationQueue notificationQueue = null;

		/// <summary>
		/// The scheduler is handed to the Then continuation in GetPanelPrefabDeferred, which
		/// updates both prefab dictionaries.
		/// </summary>
		public PanelViewService(IUnityTaskScheduler scheduler)
		{
			Log = LogManager.GetLogger<PanelViewService>();
			Scheduler = scheduler;
		}

		public static PanelViewService Current
		{
			get { return ServiceProvider.Current.GetRequiredService<PanelViewService>(); }
		}

		private ILogger Log
		{
			get;
			set;
		}

		private IUnityTaskScheduler Scheduler
		{
			get;
			set;
		}

		public PanelViewStack PanelViewStack
		{
			get { return panelViewStack; }
		}

		public FeedbackStack FeedbackStack
		{
			get { return feedbackStack; }
		}

		public PanelViewQueue PanelViewQueue
		{
			get { return panelViewQueue; }
		}

		public NotificationQueue NotificationQueue
		{
			get { return notificationQueue; }
		}

		/// <summary>
		/// Each Register method accepts only the first instance and throws on any later one. The
		/// PropertyChanging and PropertyChanged pair brackets both the field change and the
		/// matching event, so listeners read the new value.
		/// </summary>
		public void RegisterPanelViewStack(PanelViewStack viewStack)
		{
			if (null != panelViewStack)
			{
				throw new Exception("Trying to register a second PanelViewStack with the PanelViewService.  This is not currently supported!");
			}
		
			RaisePropertyChanging("PanelViewStack");
			panelViewStack = viewStack;
			if (OnPanelViewStackChanged != null)
			{
				OnPanelViewStackChanged.Invoke(panelViewStack);
			}
			RaisePropertyChanged("PanelViewStack");
		}

		public void RegisterFeedbackStack(FeedbackStack viewStack)
		{
			if (null != feedbackStack)
			{
				throw new Exception("Trying to register a second FeedbackStack with the PanelViewService.  This is not currently supported!");
			}
		
			RaisePropertyChanging("FeedbackStack");
			feedbackStack = viewStack;
			if (OnFeedbackStackChanged != null)
			{
				OnFeedbackStackChanged.Invoke(feedbackStack);
			}
			RaisePropertyChanged("FeedbackStack");
		}

		public void RegisterPanelViewQueue(PanelViewQueue viewQueue)
		{
			if (null != panelViewQueue)
			{
				throw new Exception("Trying to register a second PanelViewQueue with the PanelViewService.  This is not currently supported!");
			}
		
			RaisePropertyChanging("PanelViewQueue");
			panelViewQueue = viewQueue;
			if (OnPanelViewQueueChanged != null)
			{
				OnPanelViewQueueChanged.Invoke(panelViewQueue);
			}
			RaisePropertyChanged("PanelViewQueue");
		}

		/// <summary>
		/// Unlike the other three registrations, this one raises no dedicated event, only the
		/// property notifications.
		/// </summary>
		public void RegisterNotificationQueue(NotificationQueue queue)
		{
			if (null != notificationQueue)
			{
				throw new Exception("Trying to register a second NotificationQueue with the PanelViewService.  This is not currently supported!");
			}
		
			RaisePropertyChanging("NotificationQueue");
			notificationQueue = queue;
			RaisePropertyChanged("NotificationQueue");
		}

		/// <summary>
		/// Logs an error on every call but still returns the stack, so callers keep working. The
		/// PanelViewStack property returns the same value without logging.
		/// </summary>
		public PanelViewStack GetPanelViewStack()
		{
			Log.Error("GetPanelViewStack() was called, please fix.");
			return panelViewStack;
		}

		/// <summary>
		/// Each list holds at most two views of a PanelType, because AddPanel throws when a type
		/// already has two.
		/// </summary>
		public Dictionary<PanelType, List<PanelView>> panelDictionary = new Dictionary<PanelType, List<PanelView>>();

		/// <summary>
		/// Every registered view is deactivated, so a panel added here starts inactive whatever
		/// state it arrived in.
		/// </summary>
		public void AddPanel(PanelType panelType, PanelView panelView)
		{
			if (!panelDictionary.ContainsKey(panelType))
			{
				panelDictionary.Add(panelType, new List<PanelView>{panelView});
			}
			else
			{
				if (panelDictionary[panelType].Count >= 2)
					throw new Exception("Adding too many of one type of panel to the dictionary");
				
				panelDictionary[panelType].Add(panelView);
			}
			panelView.gameObject.SetActive(false);
		}

		/// <summary>
		/// Matches by the enum's name, so a PanelType finds the config whose PanelType string
		/// equals its ToString.
		/// </summary>
		public bool PanelConfigExists(PanelType panelType)
		{
			var panelConfigTable = StaticDataProvider.Get<GameShared.PanelConfigTable>();
			return panelConfigTable.GetPanelConfigForPanelType(panelType.ToString()) != null;
		}

		public PanelView GetHiddenPanel(PanelType panelType)
		{
			return this.GetPanelInternal(panelType, false);
		}

		public PanelView GetShowingPanel(PanelType panelType)
		{
			return this.GetPanelInternal(panelType, true);
		}

		/// <summary>
		/// Returns the first view, in insertion order, whose IsShowing equals the flag. Returns
		/// null when the type has no list or no view matches.
		/// </summary>
		private PanelView GetPanelInternal(PanelType panelType, bool showing)
		{
			List<PanelView> result = null;

			if (panelDictionary.TryGetValue(panelType, out result))
			{
				return result.Find(x => x.IsShowing == showing);
			}

			return null;
		}

		/// <summary>
		/// Takes the first registered view regardless of whether it is showing.
		/// </summary>
		public PanelView GetAnyPanel(PanelType panelType)
		{
			List<PanelView> result = null;

			if (panelDictionary.TryGetValue(panelType, out result) && result.Count > 0)
			{
				return result[0];
			}

			return null;
		}
        
        /// <summary>
        /// prefabDictionary holds finished loads, and prefabFetchPromises holds loads still
        /// running. A second request for the same type gets the running promise instead of starting
        /// another fetch. On success an entry moves from the in-flight table to the cache; on
        /// failure it is only removed, so the next call retries.
        /// </summary>
        public Dictionary<PanelType, GameObject> prefabDictionary = new Dictionary<PanelType, GameObject>();
        protected Dictionary<PanelType, IPromise<GameObject>> prefabFetchPromises = new Dictionary<PanelType, IPromise<GameObject>>();
        
		/// <summary>
		/// The finished cache is checked before the in-flight table. A type with no config fails
		/// when panelConfig.Prefab is read, and the outer catch turns that into a failed promise
		/// instead of an exception.
		/// </summary>
		public IPromise<GameObject> GetPanelPrefabDeferred(PanelType panelType)
		{
            try
            {
                var panelConfigTable = StaticDataProvider.Get<GameShared.PanelConfigTable>();
                var panelConfig = panelConfigTable.GetPanelConfigForPanelType(panelType.ToString());

                GameObject result = null;
    
                if (prefabDictionary.TryGetValue(panelType, out result))
                {
                    return Promise<GameObject>.FromValue(result);
                }

                IPromise<GameObject> panelPrefabFetchPromise = null;

                if (prefabFetchPromises.TryGetValue(panelType, out panelPrefabFetchPromise))
                {
                    return panelPrefabFetchPromise;
                }

                Stopwatch prefabLoadStopWatch = new Stopwatch ();
                prefabLoadStopWatch.Start ();

                // The Catch logs, drops the in-flight entry and rethrows, so callers still see the
                // failure while a later request can try again.
                panelPrefabFetchPromise = AssetBundleUtils.FetchAssetDeferred<GameObject>(panelConfig.Prefab)
                .Then<GameObject, GameObject>(Scheduler, delegate (GameObject loadedPrefab) {
                        prefabDictionary.Add(panelType, loadedPrefab);
                        prefabFetchPromises.Remove(panelType);
                        prefabLoadStopWatch.Stop();
                        Log.Trace("Loaded {0} Asset in {1} ms", panelConfig.PanelType, prefabLoadStopWatch.ElapsedMilliseconds);
						return loadedPrefab;
                })
                .Catch<GameObject>(delegate (Exception ex) {
                        
						Log.Error("Failed to load panel type {0} from asset bundles", panelConfig.PanelType);
                        prefabFetchPromises.Remove (panelType);
                        throw ex;
                });

                prefabFetchPromises.Add (panelType, panelPrefabFetchPromise);

                return panelPrefabFetchPromise;
            }
            catch (Exception ex)
            {
                Log.Error("Exception while attempting to load panel type {0} from asset bundles\n{1}", panelType, ex);
                return Promise<GameObject>.FromException(ex);
            }
        }
		/// <summary>
		/// Holds panel creations still in progress. While one is pending, further calls for that
		/// type get the same promise, so two quick requests yield one instance. The entry is
		/// removed when instantiation runs, and a settled entry is overwritten on the next call.
		/// </summary>
		protected Dictionary<PanelType, IPromise<PanelView>> createPanelPromises = new Dictionary<PanelType, IPromise<PanelView>>();
		public IPromise<PanelView> CreatePanelViewDeferred(PanelType panelType, Transform trans = null)
		{
			var panelConfigTable = StaticDataProvider.Get<GameShared.PanelConfigTable>();
			var panelConfig = panelConfigTable.GetPanelConfigForPanelType( panelType.ToString() );
	        if(panelConfig == null)
			{
				return Promise<PanelView>.FromException( new Exception( string.Format("PanelViewService was told to Create {0}, but static data not found.", panelType.ToString() )));
			}

			if(createPanelPromises.ContainsKey(panelType) && createPanelPromises[panelType].IsPending) return createPanelPromises[panelType];

            try
            {
                Stopwatch prefabToPanelStopWatch = new Stopwatch ();
                prefabToPanelStopWatch.Start ();

                // The instance is parented without keeping world position, then given a zero local
                // position, identity rotation and unit scale. Its RectTransform offsets are zeroed
                // so its edges sit on its anchors. A prefab without a PanelView gets one added.
                // AddPanel registers the panel and deactivates it, so the returned panel is
                // inactive, and a third creation for one type fails the promise there.
                createPanelPromises[panelType] = GetPanelPrefabDeferred(panelType).Then<GameObject, PanelView>(delegate(GameObject prefab) {
                    createPanelPromises.Remove(panelType);

                    GameObject instance = GameObject.Instantiate(prefab);
                    
                    Transform parentTransform = GetParentTransform(trans, panelConfig);
                    instance.transform.SetParent(parentTransform, false);
                    instance.transform.localPosition = Vector3.zero;
                    instance.transform.localRotation = Quaternion.identity;
                    instance.transform.localScale = Vector3.one;
                    instance.GetComponent<RectTransform>().offsetMin = Vector2.zero;
                    instance.GetComponent<RectTransform>().offsetMax = Vector2.zero;

                    PanelView panel = instance.GetComponent<PanelView>();

                    if (null == panel)
                        panel = instance.AddComponent<PanelView>();
                    
                    AddPanel(panelType, panel);
                    panel.PanelConfig = panelConfig;

                    prefabToPanelStopWatch.Stop();
                    Log.Trace("Created {0} in {1} ms", panelConfig.PanelType, prefabToPanelStopWatch.ElapsedMilliseconds);

                    return panel;
                });
            } 
            catch(Exception e) {
                Log.Error("{0}", e);
                return Promise<PanelView>.FromException(new Exception("PanelViewService failed to load " + panelConfig.Prefab + " from asset bundle"));
            }

            return createPanelPromises[panelType];
        }

        /// <summary>
        /// Only configs with Preload set are fetched, in descending Priority order. The comparator
        /// negates x minus y, so priorities 5 and 1 give -4 and 5 goes first. If the table can't be
        /// read, an already-succeeded promise is returned and nothing is loaded.
        /// </summary>
        public IPromise PreloadPanelAssetsDeferred()
        {
            Stopwatch assetsLoadStopWatch = new Stopwatch();

            int prefabCount = 0;
            List<PanelConfig> panelConfigs = null;
            var resultPromise = Promise.FromSuccess();
            try
            {
                var panelConfigTable = StaticDataProvider.Get<GameShared.PanelConfigTable>();
                var panelConfigEnum = panelConfigTable.Values;

                assetsLoadStopWatch.Start();
                panelConfigs = new List<PanelConfig>(panelConfigEnum);
                panelConfigs.Sort((x, y) => -1 * (x.Priority - y.Priority));
            }
            catch (Exception ex)
            {
                Log.Error("Failed to preload panels due to exception\n{0}", ex);
                return resultPromise;
            }

            // A completed null-valued promise gives the first ThenWaitFor something to chain onto,
            // so each fetch starts only after the previous one settles.
            IPromise<GameObject> chainedPanels = Promise<GameObject>.FromValue(null);

            foreach (var panelConfig in panelConfigs)
            {
                try
                {
                    if (!panelConfig.Preload)
                    {
                        continue;
                    }

                    // A config whose PanelType string names no enum member throws here, and the
                    // per-config catch logs it and skips that config.
                    PanelType panelType = (PanelType)Enum.Parse(typeof(PanelType), panelConfig.PanelType);

                    // panelType is declared inside the loop body, so each delegate captures its
                    // own value. Each failure is logged and turned into null, so one bad prefab
                    // doesn't stop the rest of the chain.
                    chainedPanels = chainedPanels.ThenWaitFor(delegate(GameObject obj) {
                        return GetPanelPrefabDeferred(panelType).Catch(
                            delegate(Exception ex) {
                                Log.Error("Failed to preload panel {0} from asset bundles due to exception\n{1}", panelType, ex);
                                return null;
                            });
                    });
                    // Counts fetches queued, not fetches that succeeded, so the trace figure
                    // includes failed loads.
                    prefabCount++;
                }
                catch (Exception ex)
                {
                    Log.Error("Exception while attempting to preload panel {0} from asset bundles\n{1}", panelConfig.PanelType, ex);
                }
            }
                        
            return chainedPanels.Then(delegate() {
                assetsLoadStopWatch.Stop();
                Log.Trace("Preloaded {0} panel assets in {1} ms", 
                    prefabCount, 
                    assetsLoadStopWatch.ElapsedMilliseconds 
                );
            });
        }

        /// <summary>
        /// Unlike the asset preload, these creations start together and are joined with
        /// Deferred.WhenAll, in table order with no sort. Only configs with both Preload and
        /// Instantiate set are used, and an instance already registered is reused. Each failure is
        /// logged and rethrown, so it reaches the combined promise.
        /// </summary>
        public IPromise PreloadPanelInstancesDeferred()
        {
            Stopwatch panelsLoadStopWatch = new Stopwatch();
            var panelConfigTable = StaticDataProvider.Get<GameShared.PanelConfigTable>();
			var panelConfigEnum = panelConfigTable.Values;

			var instancePromises = new List<IPromise>();

            int panelCount = 0;

            panelsLoadStopWatch.Start();

            foreach (var panelConfig in panelConfigEnum)
            {
                if (panelConfig.Preload && panelConfig.Instantiate)
                {
                    PanelType panelType = (PanelType)Enum.Parse(typeof(PanelType), panelConfig.PanelType);

                    var instancePromise = PanelViewService.Current.GetAnyOrCreatePanelViewDeferred(panelType).ToTypeless().Catch(delegate(Exception ex) {
                        Log.Error("Error while creating panel {0}: {1}", panelType, ex);
                        throw ex;
                    });

                    instancePromises.Add(instancePromise);
                    panelCount++;
                }
            }

            var panelsPromise =
                Deferred.WhenAll(instancePromises).Then(delegate() {
                    panelsLoadStopWatch.Stop();
                    Log.Trace("{0} Panels Instantiated in {1} ms", panelCount, panelsLoadStopWatch.ElapsedMilliseconds);
                });

            return panelsPromise;
        }
		/// <summary>
		/// Retrieves any view of a given panel type that currently exists, showing or not showing, or a newly created view of the panel type 
		/// </summary>
		public IPromise<PanelView> GetAnyOrCreatePanelViewDeferred(PanelType panelType, Transform defaultParent = null)
		{			
			var panelView = GetAnyPanel(panelType);
			
			// display a panel of the X type, don't care about whether it is showing or not!
			if (panelView != null)
			{
				return Promise<PanelView>.FromValue(panelView);
			}
			
			return CreatePanelViewDeferred(panelType, defaultParent);
		}

		/// <summary>
		/// Retrieves a view of the given panel type that is hidden, or creates a new view of the panel type
		/// </summary>
		public IPromise<PanelView> GetHiddenOrCreatePanelViewDeferred(PanelType panelType, Transform defaultParent = null)
		{			
			// When the only registered view of the type is showing, a new one is created. This
			// stays within AddPanel's limit of two views per type.
			var panelView = GetHiddenPanel(panelType);
			
			// if we find a panel of X type that is not showing, display it
			if (panelView != null)
			{
				return Promise<PanelView>.FromValue(panelView);
			}
			
			return CreatePanelViewDeferred(panelType, defaultParent);
		}

		/// <summary>
		/// Without a configured Parent name, uses the caller's transform, then the panel stack's,
		/// and throws if neither exists. With a name, Transform.Find searches under that root: a
		/// Parent of "Popups" resolves to a child named Popups. A missing child throws instead of
		/// falling back.
		/// </summary>
		protected Transform GetParentTransform(Transform defaultPanelTransform, PanelConfig panelConfig)
		{
			if(string.IsNullOrEmpty(panelConfig.Parent))
			{
				if(defaultPanelTransform != null) return defaultPanelTransform;
				if(PanelViewStack != null) { return PanelViewStack.transform; }
				throw new Exception(string.Format("Failed to find a GameObject to parent the {0} panel to.", panelConfig.Prefab));
			}

			var tempTransform = defaultPanelTransform;
			if(tempTransform == null)
				tempTransform = this.PanelViewStack.transform; 
			
			if(tempTransform == null)
			{
				throw new Exception(string.Format("Failed to find a GameObject to parent the {0} panel to. No search tranform.", panelConfig.Prefab));
			}
			
			var parentTransform = tempTransform.Find(panelConfig.Parent);
			if(null == parentTransform)
			{
				throw new Exception(string.Format("Failed to find a GameObject named {0} to parent the {1} panel to.", panelConfig.Parent, panelConfig.Prefab));
			}

			return parentTransform;
		}

		/// <summary>
		/// Built once on first access and cached in cityBackCommand; the command argument is
		/// ignored.
		/// </summary>
		public ICommand CityBackCommand
		{
			get
			{
				if (cityBackCommand == null)
				{
					cityBackCommand = new RelayCommand(
						delegate(object arg)
						{
							CityBackAction();
						});
				}
				return cityBackCommand;
			}
		}
		
		private ICommand cityBackCommand = null;
		
		/// <summary>
		/// After the pop, a CurrentPanelType of None means no panel remains on the stack, and only
		/// then is the building selection cleared.
		/// </summary>
		private void CityBackAction()
		{
			this.PanelViewStack.PopPanel();
            if (PanelType.None == this.PanelViewStack.CurrentPanelType)
            {
                ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().ClearSelection();
			}
		}
		
		public ICommand CityCloseCommand
		{
			get
			{
				if (cityCloseCommand == null)
				{
					cityCloseCommand = new RelayCommand(
						delegate(object arg)
						{
							CityCloseAction();
						});
				}
				return cityCloseCommand;
			}
		}
		
		private ICommand cityCloseCommand = null;
		
		/// <summary>
		/// Clears every stacked panel and the building selection unconditionally, whatever is
		/// currently showing.
		/// </summary>
		private void CityCloseAction()
		{
			panelViewStack.ClearPanels();
			ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().ClearSelection();
		}
	}
}
