/*
 * Shows queued panels one at a time, with each PanelType backed by a single cached PanelView.
 * EnqueuePanel checks the type, loads and caches a view when none exists, appends the options and
 * starts the RunQueue coroutine. RunQueue binds each entry's data context, shows the panel and
 * waits until it stops showing. ClosePanel or ClearPanels hides the current panel, which ends that
 * wait. runningQueue and currentPanelType are the state shared by these steps, and an overlay is
 * switched on while the queue runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Turbine;
using Turbine.Bindings;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Unity.Bindings;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using GameShared;

namespace GameClient
{
    public class PanelViewQueue : PanelViewMenuBase, IPanelViewQueue
    {
        /// <summary>
        /// Pending entries; each entry's panelType must already be a key in panelDictionary when
        /// RunQueue dequeues it.
        /// </summary>
        protected Queue<PanelOptions> panelOptionsQueue = new Queue<PanelOptions>();
        /// <summary>
        /// One view per panel type, reused for every entry of that type.
        /// </summary>
        protected Dictionary<PanelType, PanelView> panelDictionary = new Dictionary<PanelType, PanelView>();
        /// <summary>
        /// True from the start of RunQueue until its queue drains; StartQueue checks it so that no
        /// second coroutine starts.
        /// </summary>
        protected bool runningQueue;

        [SerializeField]
        protected GameObject screenOverlay;

        #region Implementation of IPanelViewQueue

        private ILogger Log { get; set; }

        public bool IsQueueRunning { get { return runningQueue; } }

        protected PanelType currentPanelType;

        protected virtual void Awake()
        {
            Log = LogManager.GetLogger<PanelViewQueue>();

            // Virtual call, so a subclass can register under a different role during Awake.
            RegisterWithService();

            // Nothing is queued at startup, so the overlay starts hidden.
            ToggleOverlay(false);
        }

        protected virtual void RegisterWithService()
        {
            PanelViewService service = ServiceProvider.Current.GetRequiredService<PanelViewService>();
            service.RegisterPanelViewQueue(this);
        }

        protected void ToggleOverlay(bool isOn)
        {
            // The overlay is optional; without one the toggle does nothing.
            if (screenOverlay == null)
            { 
                return;
            }

            screenOverlay.SetActive(isOn);
        }

        protected void AddPanel(PanelType panelType, PanelView panelView)
        {
            // Dictionary.Add throws ArgumentException if the type is already cached.
            panelDictionary.Add(panelType, panelView);
            panelView.gameObject.SetActive(false);

            // CanEnqueuePanel depends on the dictionary, so the enqueue command is updated after a
            // type is added.
            enqueuePanelCommand.SafeUpdate();
        }

        protected PanelView CurrentPanelView
        {
            get
            { 
                PanelType panelType = CurrentPanelType;
                // Empty means nothing is showing; any other value came from a dequeued entry,
                // whose type is already cached.
                if (PanelType.Empty == panelType)
                {
                    return null;
                }

                return panelDictionary[panelType];
            }
        }

        protected void RaiseChangedProperties()
        {
            RaisePropertyChanged("CurrentPanelType");
            RaisePropertyChanged("CurrentPanelView");
        }

        public PanelType CurrentPanelType
        {
            get { return currentPanelType; }
            protected set
            { 
                currentPanelType = value;
            }
        }


        protected ICommand enqueuePanelCommand;
        public ICommand EnqueuePanelCommand
        {
            get
            {
                if (enqueuePanelCommand == null)
                {
                    // EnqueuePanel is virtual, so a subclass override decides what executing this
                    // command does.
                    enqueuePanelCommand = new RelayCommand((arg) => EnqueuePanel((PanelOptions)arg), (arg) => CanEnqueuePanel((PanelOptions)arg));
                }

                return enqueuePanelCommand;
            }
        }

        protected IPromise<GameObject> prefabPromise;
        public virtual void EnqueuePanel(PanelOptions panelOptions)
        {
            PanelType panelType = panelOptions.panelType;

            if (!CanEnqueuePanel(panelOptions))
            {
                Log.Error("PanelViewQueue was told to Enqueue {0}, but PanelViewQueue doesn't know about that.", panelType);
                return;
            }

            if (panelOptions.debugging)
            {
                Log.Debug("PanelViewQueue: {0}", panelOptions.debugMessage);
            }

            // A cached view can be queued at once; otherwise the view is fetched asynchronously
            // first.
            if (panelDictionary.ContainsKey(panelType))
            {
                panelOptionsQueue.Enqueue(panelOptions);
                StartQueue();
            }
            else
            {
                // UI events stay blocked while the view loads; the success callback, the failure
                // callback and the synchronous catch below each unblock.
                UIEventManager.Block(this);
                try
                {
                    PanelViewService.Current.GetAnyOrCreatePanelViewDeferred(panelType, transform)
                                    .Then((panelView) => {
                                            UIEventManager.Unblock(this);
                                            // Another enqueue of the same type in flight at the
                                            // same time could already have added it, and then the
                                            // cached view is kept.
                                            if (!panelDictionary.ContainsKey(panelType))
                                            {
                                                panelDictionary.Add(panelType, panelView);
                                            }
                                            // Entries are appended in load-completion order, so
                                            // enqueues of already cached types made during a slow
                                            // load can show first.
                                            panelOptionsQueue.Enqueue(panelOptions);
                                            StartQueue();
                                        })
                                     .Catch((ex) => {
                                                    UIEventManager.Unblock(this);
                                                    Log.Warn("Exception while attempting to enqueue panel {0}\n{1}", panelOptions, ex);
                                                });
                }
                catch (Exception ex)
                {
                    UIEventManager.Unblock(this);
                    Log.Warn("Exception while attempting to enqueue panel {0}\n{1}", panelOptions, ex);
                }
            }
        }

        #endregion

        protected void StartQueue()
        {
            if (!runningQueue)
            {
                // StartCoroutine runs RunQueue up to its first yield before returning, so
                // runningQueue is already true when another StartQueue call arrives.
                StartCoroutine(RunQueue());
            }
        }

        protected IEnumerator RunQueue()
        {
            runningQueue = true;
            ToggleOverlay(true);
            // Entries enqueued while a panel is up are picked up by this same loop rather than by
            // a new coroutine.
            while (panelOptionsQueue.Count > 0)
            {
                PanelOptions panelOptions = panelOptionsQueue.Dequeue();
                currentPanelType = panelOptions.panelType;
                PanelView newPanel = panelDictionary[panelOptions.panelType];
                GameObject gameObject = newPanel.gameObject;
                Bindings panelBindings = gameObject.GetOrAddComponent<Bindings>();

                //Initialize Bindings
                if (panelOptions.DataContext != null)
                {
                    // An explicit DataContext in the options wins. Otherwise an existing context
                    // is kept, and only an unset one falls back to the config's DialogModel before
                    // Initialize.
                    panelBindings.DataContext = panelOptions.DataContext;
                }
                else if (panelBindings.DataContext == null || Value.Undefined == panelBindings.DataContext) //datacontext has not yet been initalized (ie during editor test panel)
                {
                    // Setup the default dialog model
                    if (newPanel.PanelConfig.DialogModel != null)
                    {
                        panelBindings.DataContext = newPanel.PanelConfig.DialogModel;
                    }
                    panelBindings.Initialize();
                }

                //Initialize Model if it implements GameShared.IInitializable
                if (panelBindings.DataContext is GameShared.IInitializable)
                {
                    (panelBindings.DataContext as GameShared.IInitializable).Initialize(panelOptions.ModelInitArg, panelOptions.panelType);
                }

                // The IInitializable step above runs before ShowPanel, so the context has already
                // received ModelInitArg when the panel shows.
                ShowPanel(newPanel, panelOptions);
                closePanelCommand.SafeUpdate();
                RaiseChangedProperties();
                // Polls once per frame; the next entry is shown only after this panel stops
                // showing, for example after ClosePanel hides it.
                while (newPanel.IsShowing)
                {
                    yield return null;
                }
            }
            // Reached only when the queue is empty; a later enqueue starts a fresh coroutine.
            runningQueue = false;
            ToggleOverlay(false);
        }

        protected Transform GetParentTransform(PanelConfig panelConfig)
        {
            // With no configured parent, the panel is parented to this queue's own transform.
            if (string.IsNullOrEmpty(panelConfig.Parent))
            {
                return transform;
            }
            Transform parentTransform = transform.Find(panelConfig.Parent);
            if (null == parentTransform)
            {
                // A configured parent that cannot be found throws instead of falling back to this
                // transform.
                throw new Exception(string.Format("Failed to find a GameObject named {0} to parent the {1} panel to.", panelConfig.Parent, panelConfig.Prefab));
            }
            return parentTransform;
        }

        #region Implementation of IPanelViewQueue

        protected ICommand closePanelCommand;
        public ICommand ClosePanelCommand
        {
            get
            {
                if (closePanelCommand == null)
                {
                    closePanelCommand = new RelayCommand((arg) => ClosePanel(), (arg) => CanClosePanel());
                }

                return closePanelCommand;
            }
        }

        public void ClosePanel()
        {
            if (!CanClosePanel())
            {
                Log.Warn("PanelViewQueue was told to DequeuePanel, but PanelViewQueue doesn't have anything to dequeue.");
                return;
            }

            PanelView current = panelDictionary[currentPanelType];
            current.WillHide();
            // Cleared before Hide, so CanClosePanel is already false if ClosePanel is called again
            // while the hide is still running.
            currentPanelType = PanelType.Empty;
            current.Hide(true, () => current.DidHide());
            RaiseChangedProperties();
            closePanelCommand.SafeUpdate();
        }

        #endregion

        protected ICommand clearPanelsCommand;
        public ICommand ClearPanelsCommand
        {
            get
            {
                if (clearPanelsCommand == null)
                {
                    clearPanelsCommand = new RelayCommand((arg) => ClearPanels());
                }

                return clearPanelsCommand;
            }
        }

        public void ClearPanels()
        {
            // When nothing is showing, this does nothing and any pending entries stay queued.
            if (CanClosePanel())
            {
                // Pending entries are dropped first, so RunQueue ends once the current panel hides
                // instead of showing the next one.
                panelOptionsQueue.Clear();
                PanelView topPanelView = panelDictionary[currentPanelType];
                topPanelView.WillHide();
                currentPanelType = PanelType.Empty;
                topPanelView.Hide(true, () => topPanelView.DidHide());
                RaiseChangedProperties();
                closePanelCommand.SafeUpdate();
            }
        }

        protected bool CanEnqueuePanel(PanelOptions panelOptions)
        {
            // While prefabPromise is set, no panel can be enqueued, whether cached or not.
            if (prefabPromise != null)
            {
                return false;
            }
            else if (panelDictionary.ContainsKey(panelOptions.panelType))
            {
                return true;
            }

            PanelConfigTable panelConfigTable = StaticDataProvider.Get<PanelConfigTable>();
            // An uncached type is accepted only if the static panel config table has an entry
            // under the enum value's name.
            PanelConfig panelConfig = panelConfigTable.GetPanelConfigForPanelType(panelOptions.panelType.ToString());
            return null != panelConfig;
        }

        protected bool CanClosePanel()
        {
            return currentPanelType != PanelType.Empty;
        }
    }
}
