/*
 * Runs data-driven tutorial sequences. Game events such as mode changes, panel changes, building
 * upgrades and selection, quest completion, map node selection and gaining a liege look up
 * matching sequences in static tables and enqueue them on the feedback priority queue. When a
 * queued action runs, it starts a coroutine that walks the sequence's modules and each module's
 * stages, creating a command object per stage from typeMapping and polling it until it stops
 * running. Progress is saved after each module so a sequence resumes where it stopped, and at the
 * end it is either marked complete or put on cooldown. The currentSequence field is the shared run
 * flag: clearing it from a failed stage or from Cleanup makes the nested loops stop. Initialize
 * must run first, since it loads the tables and command map, and the other listeners are attached
 * only on the first entry into City mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Services.City;
using Assets.Scripts.Tutorial.Commands;
using GameClient.Allegiance;
using GameClient.Map;
using GameShared;
using GameShared.Map;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Unity;
using UnityEngine;

namespace GameClient.Tutorial
{
    [Service]
    public partial class TutorialService_V1 : NotificationObject, IDisposable, IInitializeService
    {
        /// <summary>
        /// Compared case-insensitively against panel stack PropertyChanged names; a change to this
        /// property triggers the panel-based lookup.
        /// </summary>
        const string PropertyNameCurrentPanelType = "CurrentPanelType";

        private const string TutorialProgressLocalDiskKey = "TutorialProgress_Sequence{0}";
        private const string TutorialCooldownLocalDiskKey = "TutorialCooldown_Sequence{0}";
        private const string TutorialNotStartedPrefValue = "";
        private const string TutorialCompletePrefValue = "Complete";

        /// <summary>
        /// Raised with the sequence ID each time the sequence coroutine ends, including the early
        /// exits for already complete, on cooldown, or stopped by a failed stage; a coroutine
        /// stopped by CancelCurrentTutorial or Dispose does not raise it.
        /// </summary>
        public System.Action<DataID> OnCompleteTutorial;

        /// <summary>
        /// A stage whose CommandType has no entry here ends the whole sequence with a warning.
        /// </summary>
        private Dictionary<TutorialCommandType, Type> typeMapping;

        /// <summary>
        /// The three tables are loaded in Initialize; every lookup below depends on them being set.
        /// </summary>
        private TutorialSequenceTable tutorialSequenceData;
        private TutorialModuleTable tutorialModuleData;
        private TutorialStageTable tutorialStageData;
        
        /// <summary>
        /// Handle of the running sequence coroutine; while it is non-null, queued actions do not
        /// start a second coroutine.
        /// </summary>
        private Coroutine activeTutorial = null;

        private BuildingModel buildingModel;
        private BuildingSelectionService buildingSelectionService;
        private QuestModel questModel;
        private MapSelectionModel mapSelectionModel;
        private AllegianceModel allegianceModel;
        private FilteredGraphicRaycasterService filteredGraphicRaycasterService;

        /// <summary>
        /// Makes RegisterDelegates and CheckEnterGame run only on the first transition into City
        /// mode, so handlers are not added twice.
        /// </summary>
        private bool enteredGame = false;
        /// <summary>
        /// Set when a queued action runs, cleared by Cleanup or by a failed or unknown stage; the
        /// coroutines poll it through TutorialRunning to notice that the run was stopped.
        /// </summary>
        private TutorialSequence_V1 currentSequence = null;
        /// <summary>
        /// Set when a newly queued sequence names the running one as its VectorSequence. The module
        /// loop checks it before each stage and the sequence loop resets it before each module, so
        /// it cuts short only the module in progress.
        /// </summary>
        public bool ShouldSkip = false;
       
        /// <summary>
        /// Kept so the liege watcher can be detached from the old allegiance object when
        /// MyAllegiance is replaced.
        /// </summary>
        AllegiancePlayer myAllegiance;

        public TutorialService_V1(BuildingModel buildingModel, BuildingSelectionService buildingSelectionService, 
            QuestModel questModel, MapSelectionModel mapSelectionModel, AllegianceModel allegianceModel, 
            FilteredGraphicRaycasterService filteredGraphicRaycasterService, ILogManager logManager)
        {
            Logger = logManager.GetLogger<TutorialService_V1>();

            this.buildingModel = buildingModel;
            this.buildingSelectionService = buildingSelectionService;
            this.questModel = questModel;
            this.mapSelectionModel = mapSelectionModel;
            this.allegianceModel = allegianceModel;
            this.filteredGraphicRaycasterService = filteredGraphicRaycasterService;
        }

        public static TutorialService_V1 Current
        {
            get { return ServiceProvider.Current.GetRequiredService<TutorialService_V1>(); }
        }

        private bool TutorialRunning
        {
            // False when nothing is running or the running sequence was cancelled, failed or hit
            // an unknown command.
            get { return currentSequence != null; }
        }

        /// <summary>
        /// Read fresh each time from PanelViewService, so subscribing and unsubscribing act on
        /// whatever stack exists at that moment.
        /// </summary>
        private PanelViewStack CurrentPanelStack
        {
            get { return PanelViewService.Current.PanelViewStack; }
        }
        
        private Turbine.Logging.ILogger Logger 
        { 
            get; 
            set; 
        }
        
        public TutorialSequence_V1 CurrentSequence
        {
            get { return currentSequence; }
        }
        
        /// <summary>
        /// Tables and the command map are loaded before subscribing, because the transition handler
        /// uses them straight away.
        /// </summary>
        public void Initialize()
        {
            activeTutorial = null;

            tutorialSequenceData = StaticDataProvider.Get<TutorialSequenceTable>();
            tutorialModuleData = StaticDataProvider.Get<TutorialModuleTable>();
            tutorialStageData = StaticDataProvider.Get<TutorialStageTable>();

            InitializeCommandMapping();

            // The only listener added here; the rest wait for the first City transition in
            // OnGameModeTransitionComplete.
            GameModeManager.Current.GameModeTransitionComplete += OnGameModeTransitionComplete;
        }

        private void InitializeCommandMapping()
        {
            // A stage's CommandType selects one of these classes, which TutorialStageCoroutine
            // creates with Activator.CreateInstance; each must therefore have a public
            // parameterless constructor and derive from TutorialCommandBase.
            typeMapping = new Dictionary<TutorialCommandType, Type>
            {
                {TutorialCommandType.Analytics, typeof(TutorialCommandAnalytics)},
                {TutorialCommandType.ButtonPress, typeof(TutorialCommandButtonPress)},
                {TutorialCommandType.CameraFocus, typeof(TutorialCommandCameraFocus)},
                {TutorialCommandType.CameraIgnoreInput, typeof(TutorialCommandCameraIgnoreInput)},
                {TutorialCommandType.CharacterText, typeof(TutorialCommandCharacterText)},
                {TutorialCommandType.CharacterTextFinal, typeof(TutorialCommandCharacterTextFinal)},
                {TutorialCommandType.ClearFilteredInputWhitelist, typeof(TutorialCommandClearFilteredInputWhitelist)},
                {TutorialCommandType.CombatMapIgnoreSelection, typeof(TutorialCommandCombatMapIgnoreSelection)},
                {TutorialCommandType.Delay, typeof(TutorialCommandDelay)},
                {TutorialCommandType.DoOrSkip, typeof(TutorialCommandDoOrSkip)},
                {TutorialCommandType.EnqueuePanel, typeof(TutorialCommandEnqueuePanel)},
                {TutorialCommandType.ModifyFilteredInputWhitelist, typeof(TutorialCommandModifyFilteredInputWhitelist)},
                {TutorialCommandType.PushPanel, typeof(TutorialCommandPushPanel)},
                {TutorialCommandType.SelectLiege, typeof(TutorialCommandSelectLiege)},
                {TutorialCommandType.SetEnabledState, typeof(TutorialCommandSetEnabledState)},
                {TutorialCommandType.SetFilteredInputState, typeof(TutorialCommandSetFilteredInputState)},
                {TutorialCommandType.SetPointer, typeof(TutorialCommandSetPointer)},
                {TutorialCommandType.SetScreenHighlight, typeof(TutorialCommandSetScreenHighlight)},
                {TutorialCommandType.SetTab, typeof(TutorialCommandSetTab)},
                {TutorialCommandType.SetText, typeof(TutorialCommandSetText)},                
            };
        }

        private void MapNodeSelectionChanged()
        {
            // A selection that is not an IMapNode, including none, is ignored.
            var selectedNode = mapSelectionModel.SelectedMapNode as IMapNode;
            if (selectedNode == null)
            {
                return;
            }
            var sequences = tutorialSequenceData.FindSequenceByMapNode(selectedNode.TypeID.Name);
            EnqueueTutorialSequences(sequences);
        }

        private void MyAllegiance_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a LiegeID change to a non-empty ID, meaning a liege was gained, queues
            // anything; clearing the liege does nothing.
            if (!e.PropertyName.Equals("LiegeID", StringComparison.OrdinalIgnoreCase)) {
                return;
            }

            var myAllegiance = (AllegiancePlayer)sender;
            if (myAllegiance.LiegeID == Guid.Empty) {
                return;
            }

            // All liege-triggered sequences share the fixed key "Liege", whatever the liege is.
            var sequences = tutorialSequenceData.FindSequenceByAllegiance("Liege");
            EnqueueTutorialSequences(sequences);
        }

        private void PanelViewStackOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(PropertyNameCurrentPanelType, StringComparison.OrdinalIgnoreCase))
            {
                CheckTutorialForCurrentPanelView();
            }
        }

        private void CheckTutorialForCurrentPanelView()
        {
            // The enum name of the current panel type is the lookup key.
            var panel = CurrentPanelStack.CurrentPanelType.ToString();
            var sequences = tutorialSequenceData.FindSequenceByPanelType(panel);
            EnqueueTutorialSequences(sequences);
        }

        private void OnGameModeTransitionComplete(object sender, EventArgs e)
        {
            // On the first transition into City, gameplay events are hooked and every building's
            // current level is checked, so level-based sequences the player already qualifies for
            // get queued once.
            if (!enteredGame && GameModeManager.Current.CurrentMode == eGameMode.City)
            {
                enteredGame = true;
                RegisterDelegates();
                CheckEnterGame();
            }

            // Runs on every transition, including the first, after the enter-game checks have
            // queued their sequences.
            CheckTutorialForCurrentGameMode();
        }

        private void CheckTutorialForCurrentGameMode()
        {
            var gameMode = GameModeManager.Current.CurrentMode.ToString();
            var sequences = tutorialSequenceData.FindSequenceByGameMode(gameMode);
            EnqueueTutorialSequences(sequences);
        }

        private void OnBuildingUpgraded(BuildingModelEntry entry)
        {
            CheckTutorialForBuildingLevels(entry);
        }

        private void RegisterDelegates()
        {
            CurrentPanelStack.PropertyChanged += PanelViewStackOnPropertyChanged;
            buildingModel.BuildingUpgraded += OnBuildingUpgraded;
            buildingSelectionService.SelectionChanged += OnSelectionChanged;
            questModel.QuestCompleted += OnQuestCompleted;
            mapSelectionModel.SelectionChanged += MapNodeSelectionChanged;
            // Watches for the player's allegiance object being replaced so the liege watcher can
            // be moved to it.
            allegianceModel.PropertyChanged += AllegianceModel_PropertyChanged;
        }

        private void AllegianceModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("MyAllegiance", StringComparison.OrdinalIgnoreCase))
            {
                var model = (AllegianceModel)sender;
                // Detaching from the previous object first means a replaced allegiance no longer
                // triggers tutorials.
                if (this.myAllegiance != null)
                {
                    this.myAllegiance.PropertyChanged -= MyAllegiance_PropertyChanged;
                }
                this.myAllegiance = model.MyAllegiance;
                if (this.myAllegiance != null)
                {
                    this.myAllegiance.PropertyChanged += MyAllegiance_PropertyChanged;
                }
            }
        }

        private void CheckEnterGame()
        {
            // Only the highest-level entry of each building type is checked; for example, three
            // level-2 farms and one level-5 farm result in a single farm lookup with level 5.
            var buildingTable = StaticDataProvider.Get<BuildingTable>();
            foreach (var buildingDID in buildingTable.GetIDs())
            {
                BuildingModelEntry highestLevelBuildingModelEntry = BuildingModel.Current.GetHighestLevelModelEntryForBuildingDID(buildingDID);
                if (highestLevelBuildingModelEntry == null)
                {
                    continue;
                }
                CheckTutorialForBuildingLevels(highestLevelBuildingModelEntry);
            }
        }

        private void CheckTutorialForBuildingLevels(BuildingModelEntry entry)
        {
            // Null entries and entries with an invalid building ID are skipped rather than looked
            // up.
            if (entry == null || !entry.BuildingDID.IsValid())
            {
                return;
            }

            var sequences = tutorialSequenceData.FindSequenceByBuildingType(entry.BuildingDID, entry.Level);
            EnqueueTutorialSequences(sequences);
        }

        private void OnSelectionChanged(PlatformBase platformBase)
        {
            // Null selections and platforms without a valid building ID queue nothing.
            if (platformBase != null && platformBase.BuildingEntry.BuildingDID != DataID.Invalid)
            {
                CheckTutorialForSelection(platformBase.BuildingEntry.BuildingDID.Name);
            }
        }

        private void CheckTutorialForSelection(string name)
        {
            var sequences = tutorialSequenceData.FindSequenceBySelection(name);
            EnqueueTutorialSequences(sequences);
        }

        private void OnQuestCompleted(QuestModelEntry questModelEntry)
        {
            // Null entries and quests with an invalid ID queue nothing.
            if (questModelEntry != null && questModelEntry.QuestDID != DataID.Invalid)
            {
                CheckTutorialForQuestCompleted(questModelEntry.QuestDID.Name);
            }
        }

        private void CheckTutorialForQuestCompleted(string name)
        {
            var sequences = tutorialSequenceData.FindSequenceByQuest(name);
            EnqueueTutorialSequences(sequences);
        }
        
        // enqueues a combat map tutorial sequence once onto the tutorial queue for the given vector sequence file
        public void EnqueueVectorSequenceForTutorial(DataID did)
        {
            // The given ID names a sequence whose VectorSequence field points to a second
            // sequence; only that second one is queued, and only while both are incomplete.
            var sequenceDB = StaticDataProvider.Get<TutorialSequenceTable>();
            var sequence = sequenceDB.Get((long)did);
            if (sequence == null || IsTutorialComplete(sequence))
            {
                return;
            }

            var combatMapSequence = sequenceDB.Get((long)sequence.VectorSequence);
            if (combatMapSequence == null || IsTutorialComplete(combatMapSequence))
            {
                return;
            }

            EnqueueTutorialSequence(combatMapSequence);
        }

        private void EnqueueTutorialSequences(IEnumerable<TutorialSequence_V1> sequences)
        {
            foreach (var sequence in sequences)
            {
                EnqueueTutorialSequence(sequence);
            }
        }

        private void EnqueueTutorialSequence(TutorialSequence_V1 sequence)
        {
            // These three checks run at queue time; the completion and cooldown checks run again
            // when the coroutine starts, since state can change while the entry waits in the
            // queue.
            if (IsTutorialComplete(sequence))
            {
                return;
            }

            if (IsTutorialOnCooldown(sequence))
            {
                return;
            }

            // When DeprecatedChangeList is positive and ClientVersionUtils reports that the client
            // version exceeds it, the sequence is dropped; a value of zero or less skips this
            // check.
            if (sequence.DeprecatedChangeList > 0 && ClientVersionUtils.VersionExceedsChangelistNumber(sequence.DeprecatedChangeList))
            {
                return;
            }

            // Runs later, when the priority queue reaches this entry. currentSequence is set
            // first, and a coroutine is started only when activeTutorial is null; the coroutine
            // takes the sequence as a parameter.
            Action func = () =>
            {
                currentSequence = sequence;

                if (activeTutorial == null)
                {
                    var started = MonoBehaviourHost.Instance.StartCoroutine(TutorialSequenceCoroutine(currentSequence));
                    // Unity runs a coroutine up to its first yield inside StartCoroutine. If the
                    // coroutine already ended there (complete, on cooldown or no modules), Cleanup
                    // has cleared currentSequence, so activeTutorial stays null and the next
                    // queued entry can start one.
                    if (currentSequence != null)
                    {
                        activeTutorial = started;
                    }
                }
            };

            // Repeated events can queue the same sequence several times; the checks at coroutine
            // start drop a repeat that finished in the meantime.
            FeedbackPriorityQueue.Current.AddActionPriorityQueueEntry<TutorialPriorityQueueEntry>(func, FeedbackPriority.Tutorial);

            // Compared with the sequence set at this moment, which the action queued above has not
            // changed yet.
            if (CurrentSequence != null && sequence.VectorSequence == CurrentSequence.DID)
            {
                ShouldSkip = true;
            }
        }

        /// <summary>
        /// The parameter shadows the field, so this coroutine keeps its own sequence even after the
        /// field is cleared or replaced, while TutorialRunning still reads the field.
        /// </summary>
        private IEnumerator TutorialSequenceCoroutine(TutorialSequence_V1 currentSequence)
        {
            // have we already done it?
            if (IsTutorialComplete(currentSequence))
            {
                Cleanup();
                InvokeOnCompleteTutorial(currentSequence.DID);
                yield break;
            }

            // is it on cooldown?
            if (IsTutorialOnCooldown(currentSequence))
            {
                Cleanup();
                InvokeOnCompleteTutorial(currentSequence.DID);
                yield break;
            }

            // The saved module ID from GetTutorialProgress makes the first loop consume modules up
            // to and including it. For example, with modules A, B, C and B saved, only C runs; a
            // saved ID not in the list exhausts the enumerator, so the sequence goes straight to
            // completion.
            var moduleIdEnumerator = currentSequence.Modules.GetEnumerator();

            // find incomplete module
            DataID waitForModuleWithId = GetTutorialProgress(currentSequence);
            if (waitForModuleWithId != DataID.Invalid)
            {
                while (moduleIdEnumerator.MoveNext())
                {
                    if (waitForModuleWithId == moduleIdEnumerator.Current)
                    {
                        // keep going with this module and subsequent modules
                        break;
                    }
                }
            }            
            
            while (moduleIdEnumerator.MoveNext())
            {
                // Reset before each module, so a skip request cuts only the module that was
                // running when it arrived.
                ShouldSkip = false;
                var currentModule = tutorialModuleData.Get((long)moduleIdEnumerator.Current);

                // Unity runs the nested enumerator to its end before this coroutine continues.
                yield return TutorialModuleCoroutine(currentModule);

                // canceled while tutorial was running. Presumably by coming and going from the screen the tutorial was subscribed to.
                if (!TutorialRunning)
                {
                    // A failed or unknown stage, or Cleanup called elsewhere, clears the field.
                    // Progress for this module is then not saved, so the module runs again next
                    // time.
                    Cleanup();
                    InvokeOnCompleteTutorial(currentSequence.DID);
                    yield break;
                }

                // Saved after each finished module, so a later run resumes at the next one.
                SaveTutorialProgress(currentSequence, currentModule);
            }

            CompleteTutorial(currentSequence);
        }

        private void InvokeOnCompleteTutorial(DataID sequenceDID)
        {
            if (OnCompleteTutorial != null)
            {
                OnCompleteTutorial(sequenceDID);
            }
        }

        private IEnumerator TutorialModuleCoroutine(TutorialModule_V1 currentModule)
        {
            var stageIdEnumerator = currentModule.Stages.GetEnumerator();
            while (stageIdEnumerator.MoveNext())
            {
                // Checked before each stage, so the stage in progress when ShouldSkip is set still
                // finishes.
                if (ShouldSkip)
                {
                    yield break;
                }

                var currentStage = tutorialStageData.Get((long)stageIdEnumerator.Current);

                yield return TutorialStageCoroutine(currentStage);

                // canceled while tutorial was running. Presumably by coming and going from the screen the tutorial was subscribed to.
                if (!TutorialRunning)
                {
                    // Stops the remaining stages; the sequence loop then sees the same state and
                    // cleans up.
                    yield break;
                }
            }
        }

        private IEnumerator TutorialStageCoroutine(TutorialStage_V1 currentStage)
        {
            Type type;
            if (!typeMapping.TryGetValue(currentStage.CommandType, out type))
            {
                // Clearing currentSequence stops the whole sequence rather than skipping just this
                // stage.
                Logger.Warn("{0} is not recognized command type.", currentStage.CommandType);
                currentSequence = null;
                yield break;
            }

            // ReSharper disable once PossibleNullReferenceException
            TutorialCommandBase commandObject = (TutorialCommandBase)Activator.CreateInstance(type);

            // Begin hands the stage data to the command; the loop below then polls it once per
            // frame while it reports Running.
            commandObject.Begin(currentStage);

            while (commandObject.CurrentState == TutorialCommandBase.State.Running)
            {
                yield return null;
            }

            // Any ending state other than Failed moves on to the next stage.
            if (commandObject.CurrentState == TutorialCommandBase.State.Failed)
            {
                currentSequence = null;
                yield break;
            }
        }

        /// <summary>
        /// Turns off input filtering and its whitelist, hides the pointer, highlight and character
        /// dialog panels if shown, and removes the tutorial map selection lock. It then clears both
        /// run fields so a new sequence can start.
        /// </summary>
        private void Cleanup()
        {
            filteredGraphicRaycasterService.ClearWhitelist();
            filteredGraphicRaycasterService.SetFilteredState(false);

            var screenPointerPanelView = PanelViewService.Current.GetAnyPanel(PanelType.ScreenPointer);
            if (screenPointerPanelView != null && screenPointerPanelView.IsShowing)
            {
                screenPointerPanelView.Hide();
            }

            var screenHighlightPanelView = PanelViewService.Current.GetAnyPanel(PanelType.ScreenHighlight);
            if (screenHighlightPanelView != null && screenHighlightPanelView.IsShowing)
            {
                screenHighlightPanelView.Hide();
            }

            var characterDialogPanelView = PanelViewService.Current.GetAnyPanel(PanelType.CharacterTextDialog);
            if (characterDialogPanelView != null && characterDialogPanelView.IsShowing)
            {
                characterDialogPanelView.Hide();
            }
            mapSelectionModel.RemoveMapSelectionLock(MapSelectionModel.InputLockReason.tutorial);

            currentSequence = null;
            activeTutorial = null;
        }

        /// <summary>
        /// SaveCompletion takes precedence over RepeatCooldown. A sequence with neither flag nor
        /// cooldown leaves no record, so it can run again on its next trigger.
        /// </summary>
        private void CompleteTutorial(TutorialSequence_V1 sequence)
        {
            // cleanup tutorial garbage
            Cleanup();

            // save completion or cooldown
            if (sequence.SaveCompletion)
            {
                SaveTutorialSequence(sequence);
            }
            else if (sequence.RepeatCooldown != 0)
            {
                SetTutorialSequenceCooldown(sequence);
            }

            InvokeOnCompleteTutorial(sequence.DID);
        }

        /// <summary>
        /// Stopping the coroutine here means OnCompleteTutorial is not raised for the cancelled
        /// sequence.
        /// </summary>
        private void CancelCurrentTutorial()
        {
            // Use this if you really want to cancel the tutorial i.e. instant clear out
            currentSequence = null;

            if (activeTutorial != null)
            {
                // Stopped before Cleanup so the coroutine cannot run another step against cleared
                // state.
                MonoBehaviourHost.Instance.StopCoroutine(activeTutorial);
                activeTutorial = null;
            }

            Cleanup();
        }

        /// <summary>
        /// Resolves a sequence by its ID name and saves it as complete, the same record
        /// CompleteTutorial writes for sequences with SaveCompletion.
        /// </summary>
        public void SaveTutorialSequence(string didname)
        {
            SaveTutorialSequence(StaticDataProvider.Get<TutorialSequenceTable>().Get(DataID.GetID(didname)));
        }
        
        /// <summary>
        /// Resolves the ID through the sequence table before checking completion.
        /// </summary>
        public bool IsTutorialComplete(DataID did)
        {
            return IsTutorialComplete(StaticDataProvider.Get<TutorialSequenceTable>().Get((long)did));
        }

        /// <summary>
        /// Stops the running coroutine first, then removes event handlers, checking each source for
        /// null. Any exception is logged instead of thrown, since disposal can happen during
        /// shutdown.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (activeTutorial != null)
                {
                    MonoBehaviourHost.Instance.StopCoroutine(activeTutorial);
                    activeTutorial = null;
                }

                // avoid exceptions during shutdown
                if (ServiceProvider.Current == null)
                {
                    return;
                }

                if (CurrentPanelStack != null)
                {
                    CurrentPanelStack.PropertyChanged -= PanelViewStackOnPropertyChanged;
                }

                if (GameModeManager.Current != null)
                {
                    GameModeManager.Current.GameModeTransitionComplete -= OnGameModeTransitionComplete;
                }

                if (buildingSelectionService != null)
                {
                    buildingSelectionService.SelectionChanged -= OnSelectionChanged;
                }

                if (BuildingModel.Current != null)
                {
                    BuildingModel.Current.BuildingUpgraded -= OnBuildingUpgraded;
                }
                mapSelectionModel.SelectionChanged -= MapNodeSelectionChanged;
            }
            catch (Exception ex)
            {
                Logger.Warn("{0}", ex);
            }
        }

    }
}
