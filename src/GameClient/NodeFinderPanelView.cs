/*
 * Drives the node-finder panel from NodeFinderService. Start subscribes to the service's property
 * changes and its search started and stopped events, and StartSearch also subscribes to OnUpdate.
 * The local searching flag keeps the one-time setup in StartSearch and StopSearch from running
 * twice. Two tracked coroutines repeat prompts into the message box: one while no SelectedNode
 * exists, one while it does. OnDisable stops both, and OnDestroy removes all four subscriptions,
 * swallowing any exception.
 */
using System;
using System.Collections;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.UI;
using Turbine.Unity;

namespace GameClient {
    public class NodeFinderPanelView : PanelView {

        # region Fields
        // localization keys
        private static readonly String TARGET_FOUND = "NODE_FINDER_NODE_FOUND", TRY_LOOKING_AROUND = "NODE_FINDER_TRY_LOOKING",
            NOTHING_FOUND_NEARBY = "NODE_FINDER_FOUND_NOTHING",
            FINDING_TARGET = "NODE_FINDER_LOOKING_FOR_NODE",
            SEARCHING = "NODE_FINDER_SEARCH_ACTIVE", CREATURE = "NODE_FINDER_TARGET_NPC";

        /// <summary>
        /// Seconds OnNodeFinderUpdate waits before showing the found prompt, or before restarting
        /// the look-around prompt.
        /// </summary>
        private const float TargetFoundDelay = 1f;
        private const float LookAroundDelay = 1f;

        [SerializeField]
        private Animator searchButtonAnimator;

        [SerializeField]
        private GoToButtonController selectedNodePointer;

        [SerializeField]
        private NodeFinderMessageBox messageBox;

        /// <summary>
        /// Handles let the Stop helpers cancel these coroutines; null means the matching Start
        /// helper will launch a new one.
        /// </summary>
        private Coroutine lookAroundCoroutine, targetFoundCoroutine;

        /// <summary>
        /// This view's own state, separate from the service's IsSearching. It is set only in
        /// StartSearch and cleared only in StopSearch.
        /// </summary>
        private bool searching = false;
        #endregion

        #region Properties
        private string LocalizedTargetTypeName {
            get {
                return LocalizationService.Current.Get(NodeFinderPanelView.CREATURE,true);
            }
        }

        #endregion

        #region Methods

        void Awake() {

        }

        /// <summary>
        /// OnUpdate is not subscribed here; that happens only once a search starts.
        /// </summary>
        void Start() {
            // check to see if the node finder is already searching.
            if (!NodeFinderService.Current.IsSearching) {
                messageBox.gameObject.SetActive(false);
                selectedNodePointer.gameObject.SetActive(false);
            }

            NodeFinderService.Current.PropertyChanged += NodeFinder_PropertyChanged;
            NodeFinderService.Current.OnSearchStarted.AddListener(OnSearchStarted);
            NodeFinderService.Current.OnSearchStopped.AddListener(OnSearchStopped);
        }

        private void NodeFinder_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName.Equals("SelectedNode")) {
                // update anchor point based on whether we've found a node or not.
                if (NodeFinderService.Current.SelectedNode != null) {
                    // A zero delay shows the found prompt at once; this does nothing if that
                    // prompt is already running.
                    StartTargetFoundCoroutine(0f);
                }
                else {
                    StopTargetFoundCoroutine();
                }
                searchButtonAnimator.SetBool("Found", NodeFinderService.Current.SelectedNode != null);
            }

            // show node pointer if we're searching and node is not null
            if (NodeFinderService.Current.IsSearching && NodeFinderService.Current.SelectedNode != null) {
                selectedNodePointer.gameObject.SetActive(true);
            }
            else {
                selectedNodePointer.Hide();
            }

        }

        // This is intended to start looking if we left the panel open when
        // we lost connection.
        void OnEnable() {
            if(NodeFinderService.Current.IsSearching) {
                // On a new enable while the flag is still set, only the unguarded part of
                // StartSearch runs: the animator reset and the look-around prompt.
                StartSearch();
            }
        }

        void OnDisable() {
            // Leaves searching and the OnUpdate listener in place, so re-enabling resumes without
            // subscribing again.
            StopLookAroundCoroutine();
            StopTargetFoundCoroutine();
        }


        protected override void OnDestroy() {
            // Any exception from the base teardown or the unsubscriptions is swallowed so
            // destruction carries on.
            try {
                base.OnDestroy();
                NodeFinderService.Current.PropertyChanged -= NodeFinder_PropertyChanged;
                NodeFinderService.Current.OnSearchStarted.RemoveListener(OnSearchStarted);
                NodeFinderService.Current.OnSearchStopped.RemoveListener(OnSearchStopped);
                NodeFinderService.Current.OnUpdate.RemoveListener(OnNodeFinderUpdate);
            }
            catch { }
        }

        #region Handling Node Finder state
        // User interactions with UI
        public void ToggleSearch() {
            if (NodeFinderService.Current.IsSearching) {
                StopSearch();
            }
            else {
                // When not searching, this queues the NodeFinderDialog instead of starting a
                // search; the panel reacts later through OnSearchStarted.
                ShowSearchDialog();
            }
        }

        private void ShowSearchDialog() {
            PanelViewQueue panelQueue = PanelViewService.Current.PanelViewQueue;
            PanelOptions opt = new PanelOptions();
            opt.panelType = PanelType.NodeFinderDialog;
            panelQueue.EnqueuePanel(opt);
        }

        private void StartSearch() {
            searchButtonAnimator.SetTrigger("Normal");
            searchButtonAnimator.SetBool("Searching", true);
            searchButtonAnimator.SetBool("Found", NodeFinderService.Current.SelectedNode != null);

            // Runs on every call, before the guard below.
            StartLookAroundCoroutine();

            if (searching)
                return;

            searching = true;
            NodeFinderService.Current.OnUpdate.AddListener(OnNodeFinderUpdate);
            // {0} is TargetMinNodeLevel and {1} is the localized target name; the message stays up
            // for 2 seconds.
            messageBox.ShowMessage(String.Format(
                LocalizationService.Current.Get(FINDING_TARGET, true),
                NodeFinderService.Current.TargetMinNodeLevel, LocalizedTargetTypeName), 2);

            // When reached from OnSearchStarted the service is already searching, so it is not
            // started again.
            if (!NodeFinderService.Current.IsSearching)
                NodeFinderService.Current.StartSearchForMonsterCamp();
        }
        private void StopSearch() {
            if ( !searching )
                return;
            searching = false;
            searchButtonAnimator.SetBool("Searching", false);
            searchButtonAnimator.SetBool("Found", false);
            selectedNodePointer.Hide();
            // Calls the service only if it still reports searching, passing the button stop
            // reason.
            if (NodeFinderService.Current.IsSearching)
                NodeFinderService.Current.StopSearch(NodeFinderService.ANALYTIC_STOP_FROM_BUTTON);
            messageBox.Hide();
            NodeFinderService.Current.OnUpdate.RemoveListener(OnNodeFinderUpdate);

            StopLookAroundCoroutine();
            StopTargetFoundCoroutine();
        }

        private void OnSearchStarted() {
            // don't try to start the search if we are closed or already searching.
            if (!this.gameObject.activeInHierarchy || searching)
                return;
                
            StartSearch();
        }
        private void OnSearchStopped() {
            StopSearch();
        }

        private void OnNodeFinderUpdate() {
            if (NodeFinderService.Current.SelectedNode != null) {
                StopLookAroundCoroutine();
                // Waits TargetFoundDelay before the first found message.
                StartTargetFoundCoroutine(TargetFoundDelay);
            }
            else {
                // not found, start coroutine.
                if (lookAroundCoroutine != null)
                    StopLookAroundCoroutine();
                // Also cancels any pending StartLookAroundPromptAfterDelay, so repeated updates
                // keep only the latest delay.
                this.StopAllCoroutines();
                this.StartCoroutine(StartLookAroundPromptAfterDelay(LookAroundDelay));
            }
        }
        #endregion Handling node finder  state

        #region Controlling message timing
        /// <summary>
        /// The look-around prompt adds its own 3-second wait, so the first "nothing found" message
        /// appears about 4 seconds after an update with no node.
        /// </summary>
        private IEnumerator StartLookAroundPromptAfterDelay(float delay) {
            yield return new WaitForSeconds(delay);
            StartLookAroundCoroutine();
        }

        private void StartLookAroundCoroutine() {
            if( lookAroundCoroutine == null )
                lookAroundCoroutine = this.StartCoroutine(LookAroundPrompt());
        }

        private void StopLookAroundCoroutine() {
            if (lookAroundCoroutine != null) {
                this.StopCoroutine(lookAroundCoroutine);
                lookAroundCoroutine = null;
            }
        }

        private void StartTargetFoundCoroutine(float delay = 2f) {
            if (targetFoundCoroutine == null)
                targetFoundCoroutine = this.StartCoroutine(TargetFoundPrompt(delay));
        }

        private void StopTargetFoundCoroutine() {
            if (targetFoundCoroutine != null) {
                this.StopCoroutine(targetFoundCoroutine);
                targetFoundCoroutine = null;
            }
        }

        // coroutine that guides the look around message
        private IEnumerator LookAroundPrompt() {
            yield return new WaitForSeconds(3);
            while (NodeFinderService.Current.SelectedNode == null) {
                // Each message lasts 0.5 s but is refreshed every 0.25 s, so the box stays up
                // without flicker; once a node appears the last message hides on its own.
                messageBox.ShowMessage(LocalizationService.Current.Get(NOTHING_FOUND_NEARBY, true), 0.5f);
                yield return new WaitForSeconds(0.25f);
            }
        }

        private IEnumerator TargetFoundPrompt(float delay = 0) {
            if (delay > 0) {
                yield return new WaitForSeconds(delay);
            }
            // Same overlapping refresh as LookAroundPrompt, repeated for as long as a node stays
            // selected.
            while (NodeFinderService.Current.SelectedNode != null) {
                messageBox.ShowMessage(String.Format(
                    LocalizationService.Current.Get(TARGET_FOUND, true), LocalizedTargetTypeName), 0.5f);
                yield return new WaitForSeconds(0.25f);
            }
        }
        #endregion
        #endregion Methods
    }//class NodeFinderPanelView
}//namespace GameClient
