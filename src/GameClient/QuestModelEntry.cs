/*
 * Tracks one quest for the client. It loads the quest and category definitions by ID, keeps its
 * current and target progress, and works out whether the quest can be claimed. Server responses
 * and local game events (crafting, research, troop training, building levels) feed progress in,
 * and every update ends in SetDerivedValues. That method sets IsClaimable and the progress ratio
 * and refreshes the claim commands. When an auto-claim quest becomes claimable, the entry waits
 * for the city mode and empty panel stacks, then claims through QuestModel. The same file also
 * defines feed event types for rally creation, destruction, engagement, joining and leaving, each
 * carrying a march ID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using UnityEngine;

using GameClient.Tutorial;

using Turbine;
using Turbine.Unity;
using Turbine.Collections;
using Turbine.ComponentModel;
using ServiceClients.Shared;
using GameShared;
using Turbine.Bindings;
using GameShared.Combat;
using Turbine.Threading.Deferrable;
using UnityEngine.UI;
using Turbine.Game;

namespace GameClient
{
    /// <summary>
    /// Overall responsibilities of the Quest Model Entry.
    /// 
    /// Hold onto the static data defs of the quest entry (quest and category).
    /// Hold onto any addition client processing data (e.g. "Enemy Kills", amount of kills).
    /// Update the additional client processing values.
    /// Publish events to update the UI.
    /// Submit a Claim action for handling quest rewards.
    /// </summary>
	public class QuestModelEntry : NotificationObject, IComparable, IDisposable, ITargetSelector
	{
        /// <summary>
        /// Compared with QuestData.GoToType, both in HandleIDidIt and in the switch in GoToTarget,
        /// to recognise quests that are completed by finishing a tutorial.
        /// </summary>
        private const string gotoTypeTutorial = "tutorial";
        /// <summary>
        /// Source name passed with the StatName trigger when the tutorial go-to path fires a
        /// tutorial event.
        /// </summary>
        private const string TutorialTriggerSource = "QuestModel";
        
        /// <summary>
        /// These three lists are filled by UpdateQuestRewards. They are cleared and rebuilt on each
        /// call rather than replaced, so bound views keep the same list instances.
        /// </summary>
        private NotifyList<RewardXP> questRewardXPs = new NotifyList<RewardXP>();
        private NotifyList<RewardCurrency> questRewardCurrencies = new NotifyList<RewardCurrency>();
        private NotifyList<RewardItem> questRewardItems = new NotifyList<RewardItem>();

        /// <summary>
        /// Becomes true once reward details have been applied by UpdateQuestRewards. It never goes
        /// back to false in this class.
        /// </summary>
        public bool HasGottenDetails
        {
            get { return hasGottenDetails; }
            private set {
                this.SetProperty(ref hasGottenDetails, value, "HasGottenDetails");
            }
        }
        private bool hasGottenDetails = false;

        public NotifyList<RewardXP> QuestRewardXPs
        {
            get
            {
                return this.questRewardXPs;
            }

            set
            {
                SetProperty(ref this.questRewardXPs, value, "QuestRewardXPs");
            }
        }

        public NotifyList<RewardCurrency> QuestRewardCurrencies
        {
            get
            {
                return this.questRewardCurrencies;
            }

            set
            {
                SetProperty(ref this.questRewardCurrencies, value, "QuestRewardCurrencies");
            }
        }

        public NotifyList<RewardItem> QuestRewardItems
        {
            get
            {
                return this.questRewardItems;
            }

            set
            {
                SetProperty(ref this.questRewardItems, value, "QuestRewardItems");
            }
        }

        #region Static Data Fields

        public DataID QuestDID
        {
            get
            {
                return this.questDID;
            }

            // Setting the ID loads the quest row and then the category row named by that quest. It
            // then runs the tutorial check, which reads QuestData, so the two lookups must come
            // first.
            set
            {
                SetProperty(ref this.questDID, value, "QuestDID");
                this.QuestData = StaticDataProvider.Get<QuestTable>().Get(this.QuestDID);
                this.CategoryData = StaticDataProvider.Get<QuestCategoryTable>().Get(this.QuestData.Category);
                HandleIDidIt();
            }
        }
        private DataID questDID;

        public GameShared.Quest QuestData
        {
            get
            {
                return this.questData;
            }

            set
            {
                SetProperty(ref this.questData, value, "QuestData");
            }
        }
        private GameShared.Quest questData;

        public QuestCategory CategoryData
        {
			get
			{
				return this.categoryData;
			}

			set
			{
				SetProperty(ref this.categoryData, value, "CategoryData");
			}
        }
        private QuestCategory categoryData;

        #endregion

        #region Data Bound Server Fields

        /// <summary>
        /// After a local or server update this is normally within 0..TargetValue. Quests that check
        /// a stat containing "gearmaxlevel" are collapsed to 0 or 1 in SetDerivedValues.
        /// </summary>
        public int CurrentValue
        {
            get
            {
                return this.currentValue;
            }

            set
            {
                SetProperty(ref this.currentValue, value, "CurrentValue");
            }
        }
        private int currentValue;

        public int TargetValue
        {
            get
            {
                return this.targetValue;
            }

            // The reassignment runs only when SetProperty reports that the target actually
            // changed.
            set
            {
                // Update the current value to its old value, to refresh all derived values
                if (SetProperty(ref this.targetValue, value, "TargetValue"))
                {
                    CurrentValue = this.currentValue;
                }
            }
        }
        private int targetValue;

        #endregion

        #region Clent Processed Fields

        /// <summary>
        /// Computed only in SetDerivedValues as CurrentValue divided by TargetValue, using float
        /// division. For example, 3 of 4 gives 0.75.
        /// </summary>
        public float ProgressRatio
        {
            get
            {
                return this.progressRatio;
            }

            set
            {
                SetProperty(ref this.progressRatio, value, "ProgressRatio");
            }
        }
        private float progressRatio;

        public bool IsClaimable
        {
			get
			{
				return this.isClaimable;
			}

			// Auto-claim fires only on a false-to-true transition, for a category flagged
			// AutoClaim, while no claim is in flight. Setting true again, or setting false, does
			// nothing extra.
			set
			{
                bool prevClaimable = this.IsClaimable;

                SetProperty( ref this.isClaimable, value, "IsClaimable");

                if( !prevClaimable
                    && this.IsClaimable
                    && this.CategoryData.AutoClaim
                    && !this.IsClaiming )
                {
                    this.AutoClaim();
                }
			}
		}
        private bool isClaimable;

        public bool IsClaiming
        {
            get { return isClaiming; }
            // The field is written directly, without a property notification. Only
            // ClaimQuestCommand is refreshed here, so the HUD command re-evaluates on the next
            // SetDerivedValues.
            set 
            { 
                isClaiming = value; 
                ClaimQuestCommand.SafeUpdate();
            }
        }
        private bool isClaiming;

        #endregion

        /// <summary>
        /// True when the quest's StatName contains "gearmaxlevel". Progress is then shown as done
        /// or not done (1 of 1 or 0 of 1) instead of a count.
        /// </summary>
        private readonly bool isBoolean;
        /// <summary>
        /// The raw target from the last non-meta server update. It stays 0 until UpdateQuestValues
        /// runs. It is the threshold used by the local crafting update.
        /// </summary>
        private int serverTargetValue;
        private const string craftingStat = "gearmaxlevel";

        #region Edit Time Constructor
        /// <summary>
        /// Client Side Initialization made by QuestModel.
        /// </summary>
        public QuestModelEntry(DataID questDID)
        {
            // QuestDID must be set first, because its setter fills QuestData, which the next line
            // reads.
            QuestDID = questDID;
            isBoolean = QuestData.StatName.Contains(craftingStat);
        }
        #endregion

        #region auto-claim quests

        /// <summary>
        /// Works as a chain of gates re-entered from event handlers. A category without a reward
        /// panel claims at once with priority 10. Otherwise the claim waits for the City game mode,
        /// then an empty panel stack, then an empty feedback stack. Each wait subscribes a handler
        /// that detaches itself and calls back here, so all gates are re-checked in order. Only
        /// when every gate passes does it detach all handlers and claim with priority 1.
        /// </summary>
        private void AutoClaim()
        {
            if( this.CategoryData.RewardPanel == DataID.Invalid )
            {
                ClaimQuestDeferred( 10, "quest_panel" );
                return;
            }

            if( GameModeManager.Current.CurrentMode != eGameMode.City )
            {
                GameModeManager.Current.GameModeTransitionComplete += GameModeManager_GameModeTransitionComplete;
                return;
            }

            if( PanelViewService.Current.PanelViewStack.CurrentPanelType != LinearWorldPanelCatalog.NullPanelType )
            {
                PanelViewService.Current.PanelViewStack.PropertyChanged += PanelViewStack_PropertyChanged;
                return;
            }

            if( PanelViewService.Current.FeedbackStack.CurrentPanelType != LinearWorldPanelCatalog.NullPanelType )
            {
                PanelViewService.Current.FeedbackStack.PropertyChanged += FeedbackStack_PropertyChanged;
                return;
            }

            // A claim may have started through a command while waiting, so the entry is not
            // claimed twice from here.
            if( !this.IsClaiming )
            {
                GameModeManager.Current.GameModeTransitionComplete -= GameModeManager_GameModeTransitionComplete;
                PanelViewService.Current.PanelViewStack.PropertyChanged -= PanelViewStack_PropertyChanged;
                PanelViewService.Current.FeedbackStack.PropertyChanged -= FeedbackStack_PropertyChanged;

                ClaimQuestDeferred( 1, "quest_panel" );
            }
        }

        /// <summary>
        /// The handler detaches before re-running AutoClaim, so each transition re-enters it only
        /// once, and AutoClaim may subscribe again.
        /// </summary>
        private void GameModeManager_GameModeTransitionComplete(object sender, EventArgs args)
        {
            GameModeManager.Current.GameModeTransitionComplete -= GameModeManager_GameModeTransitionComplete;
            this.AutoClaim();
        }

        private void PanelViewStack_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only a change of CurrentPanelType to the null panel means the stack has emptied.
            // Other property changes are ignored and the handler stays attached.
            if( args.PropertyName == "CurrentPanelType" && ((PanelViewStack)sender).CurrentPanelType == LinearWorldPanelCatalog.NullPanelType )
            {
                PanelViewService.Current.PanelViewStack.PropertyChanged -= PanelViewStack_PropertyChanged;
                this.AutoClaim();
            }
        }

        private void FeedbackStack_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Same rule as for the panel stack, applied to the feedback stack. The sender is cast
            // to PanelViewStack.
            if( args.PropertyName == "CurrentPanelType" && ((PanelViewStack)sender).CurrentPanelType == LinearWorldPanelCatalog.NullPanelType )
            {
                PanelViewService.Current.FeedbackStack.PropertyChanged -= FeedbackStack_PropertyChanged;
                this.AutoClaim();
            }
        }

        #endregion

        #region Update Local Fields

        /// <summary>
        /// Each check returns silently: wrong category, an item without a slot, or a stat name that
        /// does not mention the item's slot. Progress is replaced by the item's required lord
        /// level, not added to it.
        /// </summary>
        public void UpdateLocalCraftingClaimed( GameShared.Item craftedItem )
        {
            // Make sure this quest entry belongs to the Crafting category
            if( this.CategoryData.DID != ReservedDataID.QuestCategoryCraftingLevel )
            {
                return;
            }

            // Make sure the crafted item has a slot
            if( !craftedItem.HasSlot() )
            {
                return;
            }

            // Check if the quest pertains to this slot's equipment
            if( !this.questData.StatName.Contains( craftedItem.EquipmentSlot.Name ) )
            {
                return;
            }

            // Make sure we actually got a legit value
            if( craftedItem.RequiredLordLevel.HasValue && !(craftedItem.RequiredLordLevel < this.serverTargetValue ) )
            {
                this.CurrentValue = craftedItem.RequiredLordLevel.Value;
                SetDerivedValues();
            }
        }

        /// <summary>
        /// Counts how many researches in the tech's category have reached level 1 or more. The
        /// quest is completed only when that count meets the target. A lower count leaves
        /// CurrentValue unchanged, so there is no partial progress.
        /// </summary>
        public void UpdateLocalResearchQuest(ResearchModelEntry researchEntry)
        {
            // Make sure this quest entry belongs to the Research category
            if (this.CategoryData.DID != ReservedDataID.QuestCategoryResearch)
                return;

            // Check if the quest pertains to this tech
            if (this.questData.StatName.Contains(researchEntry.TechStaticData.Category.Name))
            {
                NotifyList<ResearchModelEntry> objects;
                // If no research list exists for the category, progress is left alone.
                if (!ResearchModel.Current.TryGetResearch(researchEntry.TechStaticData.Category, out objects))
                    return;

                int count = 0;
                foreach (var r in objects)
                {
                    if (r.Level >= 1)
                        count++;
                }

                // Make sure we actually got a legit value
                if (count >= this.TargetValue)
                {
                    this.CurrentValue = this.TargetValue;
                    SetDerivedValues();
                }
            }
        }

        /// <summary>
        /// The troop must match both the combat class and the tier parsed from the quest stat. If
        /// the stat does not parse, nothing changes.
        /// </summary>
        public void UpdateLocalTroopTrainingQuest(ICombatUnit troopUnit, int quantity)
        {
            // Make sure this quest entry belongs to the Troop Training category
            if (this.CategoryData.DID != ReservedDataID.QuestCategoryTroopTraining)
                return;

            // Check if the quest pertains to this troop type
            CombatClass combatClass = new CombatClass();
            int troopTier = 0;
            if (this.questData.ParseStatForTrainingTroopType(out combatClass, out troopTier))
            {
                if (troopUnit.CombatClass.Equals(combatClass) && troopUnit.Tier == troopTier)
                {
                    // Make sure we don't exceed the target value
                    if ((this.CurrentValue + quantity) >= TargetValue)
                    {
                        this.CurrentValue = this.TargetValue;
                    }
                    else
                    {
                        this.CurrentValue += quantity;
                    }

                    SetDerivedValues();
                }
            }
        }

        /// <summary>
        /// The quest's GoToTarget names the building. Only reaching the target level completes it,
        /// and lower levels are not recorded.
        /// </summary>
        public void UpdateLocalBuildingQuest(BuildingModelEntry modelEntry)
        {
            // Make sure this quest entry belongs to the Building Upgrade category
            if (this.CategoryData.DID != ReservedDataID.QuestCategoryBuildings)
                return;

            // Check if the quest pertains to this building
            if (modelEntry.BuildingDID.Equals(this.questData.GoToTarget))
            {
                // Make sure we actually got a legit value
                if (modelEntry.Level >= this.TargetValue)
                {
                    this.CurrentValue = this.TargetValue;
                    SetDerivedValues();
                }
            }
        }

        /// <summary>
        /// Meta-category quests take a separate path that rebases values on the previous tier. For
        /// every other quest, TargetValue is set before CurrentValue so that the derived values
        /// computed at the end see both.
        /// </summary>
        public void UpdateQuestValues(QuestResponseObject questObject)
        {
            bool isLordLevelQuest = (this.CategoryData.DID == ReservedDataID.QuestCategoryLordLevel);

            if (this.CategoryData.DID == QuestModel.MetaCategoryDID)
            {
                ConfigureValuesForMeta(questObject);
                return;
            }

            this.TargetValue = questObject.TargetValue;
            this.serverTargetValue = questObject.TargetValue;

            int value = questObject.CurrentValue;

            BuildingTable buildingTable = StaticDataProvider.Get<BuildingTable>();
            // If the go-to target is a building definition and the player owns any of them, the
            // highest building level replaces the server's current value. With levels 3, 7 and 5,
            // progress is 7.
            if (this.QuestData.GoToTarget != DataID.Invalid && buildingTable.Get((long)this.QuestData.GoToTarget) != null)
            {
                NotifyList<BuildingModelEntry> buildingEntries = BuildingModel.Current.GetBuildingEntriesForDID(this.questData.GoToTarget);
                if (buildingEntries.Count > 0)
                {
                    value = 0;
                    foreach (BuildingModelEntry bme in buildingEntries)
                    {
                        if (bme != null && bme.Level > value)
                        {
                            value = bme.Level;
                        }
                    }
                }
            }

            // For lord-level quests the server value is used as is, except that 0 is shown as 1.
            // This overrides the building result above.
            if(isLordLevelQuest)
            {
                value = questObject.CurrentValue == 0 ? 1 : questObject.CurrentValue;
            }

            this.CurrentValue = value;

            SetDerivedValues();
        }

        /// <summary>
        /// Each reward item is sorted by its definition's default bag. Items whose default bag is
        /// the wallet are shown as currency and the rest as items. The three lists are cleared
        /// first, so repeated calls do not duplicate rewards.
        /// </summary>
        public void UpdateQuestRewards(QuestServiceClient.QuestRewardObject rewards)
        {
            this.HasGottenDetails = true;

            //Rewards
            QuestRewardCurrencies.Clear();
            QuestRewardItems.Clear();

            ItemTable itemTable = StaticDataProvider.Get<ItemTable>();
            foreach (ServiceClients.Shared.Item item in rewards.Items)
            {
                if (itemTable.Get(item.Def).DefaultBag == ReservedDataID.WalletBag)
                {
                    this.questRewardCurrencies.Add(new RewardCurrency(item));
                }
                else
                {
                    this.QuestRewardItems.Add(new RewardItem(item));
                }
            }

            this.QuestRewardXPs.Clear();
            foreach (ServiceClients.Shared.Experience experience in rewards.XP)
            {
                this.QuestRewardXPs.Add(new RewardXP(experience));
            }
        }

        #endregion

        /// <summary>
        /// Progress is rebased so it counts from the goal of the first prerequisite quest. For
        /// example, with a prerequisite goal of 10, a server target of 25 and a current value of
        /// 14, the target becomes 14 and the current value becomes 3, clamped to 0..14. int.Parse
        /// throws if that StatGoal is not numeric.
        /// </summary>
        private void ConfigureValuesForMeta(QuestResponseObject questObject)
        {
            int previousTierTargetValue = 0;
            if (this.QuestData.PrerequisiteQuests != null && this.QuestData.PrerequisiteQuests.Count > 0)
            {
                GameShared.Quest prereqQuestData = StaticDataProvider.Get<QuestTable>().Get(this.QuestData.PrerequisiteQuests[0]);
                previousTierTargetValue = int.Parse(prereqQuestData.StatGoal);
            }

            this.TargetValue = questObject.TargetValue - previousTierTargetValue - 1;
            this.CurrentValue = Mathf.Clamp(questObject.CurrentValue - previousTierTargetValue - 1, 0, TargetValue);
            SetDerivedValues();
        }

        /// <summary>
        /// Claimability is decided before any boolean collapse, so a yes/no quest completes on its
        /// raw values. Setting IsClaimable here can start AutoClaim before ProgressRatio is
        /// updated. With a TargetValue of 0, the float division gives infinity or NaN instead of
        /// throwing.
        /// </summary>
        private void SetDerivedValues()
        {
            this.IsClaimable = this.CurrentValue >= this.TargetValue;

            // Yes/no quests become 1 of 1 or 0 of 1. Assigning TargetValue also runs its setter,
            // which reassigns CurrentValue.
            if (isBoolean)
            {
                this.CurrentValue = this.IsClaimable ? 1 : 0;
                this.TargetValue = 1;
            }

            this.ProgressRatio = (float)this.CurrentValue / (float)this.TargetValue;

            this.ClaimQuestCommand.SafeUpdate();
            this.ClaimQuestFromHudCommand.SafeUpdate();
        }

        /// <summary>
        /// Runs from the QuestDID setter, so at construction IsClaimable is still false. Both
        /// tutorial sources (the on-disk sequence progress and the tutorial service) are checked
        /// independently. Only when the service reports the tutorial as incomplete does the entry
        /// subscribe to wait for it.
        /// </summary>
        private void HandleIDidIt()
        {
            if( this.QuestData.GoToType == gotoTypeTutorial )
            {
                var progressToDisk = ServiceProvider.Current.GetRequiredService<TutorialProgressToDisk>();
                if (progressToDisk.IsSequenceComplete(this.QuestData.GoToTarget) && !this.IsClaimable)
                {
                    IDidItDeferred();
                }

                if (TutorialService_V1.Current.IsTutorialComplete( this.QuestData.GoToTarget ) && !this.IsClaimable )
                {
                    this.IDidItDeferred();
                }
                else
                {
                    TutorialService_V1.Current.OnCompleteTutorial += OnCompleteTutorial;
                }
            }
        }

        private void IDidItDeferred()
        {
            var questModel = ServiceProvider.Current.GetRequiredService<QuestModel>();
            // Reports one more than the current progress to QuestModel.
            questModel.IDidItDeferred(this.QuestDID, this.CurrentValue + 1);
        }

        #region ClaimQuestCommand

        /// <summary>
        /// Command to claim the quest rewards
        /// </summary>
        public ICommand ClaimQuestCommand
        {
            // Created lazily on first access. The execute path claims with priority 10 from the
            // quest panel, and execution is allowed only while CanClaimQuest is true.
            get
            {
                if (claimQuestCommand == null)
                {
                    claimQuestCommand = new PromiseCommand(
                        (arg) => { return ClaimQuestDeferred( 10, "quest_panel" ); },
                        (arg) => { return CanClaimQuest(); });
                }

                return claimQuestCommand;
            }
        }

        public ICommand ClaimQuestFromHudCommand
        {
            // Identical to ClaimQuestCommand except that the claim location is reported as "hud".
            // Both commands share CanClaimQuest.
            get
            {
                if (claimQuestFromHudCommand == null)
                {
                    claimQuestFromHudCommand = new PromiseCommand(
                        (arg) => { return ClaimQuestDeferred( 10, "hud" ); },
                        (arg) => { return CanClaimQuest(); });
                }

                return claimQuestFromHudCommand;
            }
        }

        /// <summary>
        /// Asks the quest service for details, then applies the rewards when the promise resolves.
        /// Nothing here handles a failed request.
        /// </summary>
        public void GetDetailsDeferred()
        {
            var questService = ServiceProvider.Current.GetRequiredService<QuestServiceClient.QuestService>();
            questService.GetQuestDetailsDeferred( this.QuestDID )
                .Then( response =>
                {
                    UpdateQuestRewards(response.Rewards);
                    this.HasGottenDetails = true;
                } );
        }

        /// <summary>
        /// IsClaiming is set before the request, which disables both commands through
        /// CanClaimQuest. This method does not clear it again.
        /// </summary>
        private IPromise ClaimQuestDeferred(int priority, string claimLocation = "quest_panel" )
        {
            IsClaiming = true;
            var questModel = ServiceProvider.Current.GetRequiredService<QuestModel>();
            return questModel.ClaimQuestDeferred(this, priority, claimLocation);
        }

        private bool CanClaimQuest()
        {
            return (IsClaimable && !IsClaiming);
        }

        private ICommand claimQuestCommand;
        private ICommand claimQuestFromHudCommand;

        #endregion

        #region QuestGoToCommand

        /// <summary>
        /// Command to navigate the player to the quest target - a building, a panel, a battle, etc
        /// </summary>
        public ICommand QuestGoToCommand
        {
            get
            {
                if (questGoToCommand == null)
                {
                    questGoToCommand = new RelayCommand((arg) => { GoToTarget(); });
                }

                return questGoToCommand;
            }
        }

        /// <summary>
        /// Open panels and queued panels are cleared first so the navigation is not hidden behind
        /// them. Building quests highlight the building named by GoToTarget. Troop, crafting and
        /// research quests turn the GoToType string into a building ID. Other categories fall
        /// through to the switch on GoToType.
        /// </summary>
        private void GoToTarget()
        {
            ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewQueue.ClearPanels();
            ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.ClearPanels();
            if ( QuestData.Category == ReservedDataID.QuestCategoryBuildings )
            {
                HighlightActionBox(DataID.GetOrCreate(QuestData.GoToTarget));
            }
            else if (QuestData.Category == ReservedDataID.QuestCategoryTroopTraining)
            {
                HighlightActionBox(DataID.GetOrCreate(QuestData.GoToType));
            }
            else if (QuestData.Category == ReservedDataID.QuestCategoryCraftingLevel)
            {
                HighlightActionBox(DataID.GetOrCreate(QuestData.GoToType));
            }
            else if (QuestData.Category == ReservedDataID.QuestCategoryResearch)
            {
                HighlightActionBox(DataID.GetOrCreate(QuestData.GoToType));
            }
            else
            {
                switch (QuestData.GoToType)
                {
                    case "building":
                        GoToBuilding(QuestData.GoToTarget);
                        break;
                    // Switches to the combat map and starts the node search only after the
                    // transition promise resolves, so the search runs in the new scene.
                    case "Monster":
                        global::SceneTransitionVisualManager.Instance.TransitionScenesDeferred(eGameMode.CombatMap)
                            .Then(() =>
                                {
                                    NodeFinderService.Current.StartSearchForQuestEntry(this);
                                });
                        break;
                    case gotoTypeTutorial:
                        // The tutorial is identified by StatName. It is queued, recorded as a
                        // triggered event, and then the tutorial service evaluates its triggers.
                        TutorialService_V1.Current.EnqueueVectorSequenceForTutorial(DataID.GetOrCreate(QuestData.StatName));
                        var tutorialService = ServiceProvider.Current.GetRequiredService<GameShared.TutorialService>();
                        tutorialService.AddTriggeredEvent(TutorialTriggerSource, this.QuestData.StatName);
                        tutorialService.Evaluate();
                        break;
                    default:
                        // if we located a building that was not in an easily hard-coded location, default to the old way in case we can glean useful information
                        if ( QuestData.GoToType.StartsWith("bldg_", StringComparison.InvariantCulture))
                        {
                            GoToBuilding( DataID.GetOrCreate(QuestData.GoToType) );
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Moves to the building, then asks QuestModel to focus this quest.
        /// </summary>
        private void HighlightActionBox(DataID buildingDID)
        {
            GoToBuilding(buildingDID);
            QuestModel.Current.FocusOnQuest(this);
        }

        /// <summary>
        /// Moving to the building can open a panel. If one is showing, the action box is skipped.
        /// </summary>
        public void GoToBuilding(DataID buildingDID)
        {
            BuildingModel buildingModel = ServiceProvider.Current.GetRequiredService<BuildingModel>();
            buildingModel.GoToBuilding(buildingDID, true);

            // make sure nothing has changed before we show the actionbox
            if (PanelViewService.Current.PanelViewStack.CurrentPanelType != LinearWorldPanelCatalog.NullPanelType)
            {
                return;
            }

            // if we are at the target, force showing the actionlist
            BuildingModelEntry selectedBuilding = ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().SelectedBuilding;
            // If no building ended up selected, the move is issued a second time to force the
            // action list open.
            if (selectedBuilding == null || selectedBuilding.BuildingDID == DataID.Invalid)
            {
                buildingModel.GoToBuilding(buildingDID, true);
            }
        }

        private ICommand questGoToCommand;

        /// <summary>
        /// Only the tutorial named by GoToTarget counts. The handler then detaches, so it reports
        /// at most once per subscription.
        /// </summary>
        private void OnCompleteTutorial(DataID tutorialDID)
        {
            if (tutorialDID == this.QuestData.GoToTarget)
            {
                this.IDidItDeferred();

                TutorialService_V1.Current.OnCompleteTutorial -= OnCompleteTutorial;
            }
        }

        #endregion


        #region Comparer

        // Comparers need to be paired
        public static bool operator <(QuestModelEntry first, QuestModelEntry second)
        {
            // Both operators call CompareTo on the left operand, so a null left operand throws
            // instead of comparing.
            return first.CompareTo(second) < 0;
        }
        public static bool operator >(QuestModelEntry first, QuestModelEntry second)
        {
            return first.CompareTo(second) > 0;
        }

        /// <summary>
        /// A null argument sorts before this entry. An argument of any other type throws
        /// InvalidCastException at the cast. Lower priority values sort first.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return 1;
            }

            QuestModelEntry other = (QuestModelEntry)obj;

            // Sorts by category priority, then by quest priority. Entries with equal priorities
            // compare as equal.
            if (this.CategoryData.Priority < other.CategoryData.Priority)
                return -1;
            else if (this.CategoryData.Priority > other.CategoryData.Priority)
                return 1;
            else if (this.QuestData.Priority < other.QuestData.Priority)
                return -1;
            else if (this.QuestData.Priority > other.QuestData.Priority)
                return 1;
            else
                return 0;
        }

        #endregion


        #region IDisposable Support

        /// <summary>
        /// Dispose of resources.
        /// </summary>
        public void Dispose()
        {
            // Returns early when no game mode manager exists. Only the game-mode transition
            // handler is detached here.
            if( GameModeManager.Current == null )
            {
                return;
            }

            GameModeManager.Current.GameModeTransitionComplete -= GameModeManager_GameModeTransitionComplete;
        }

        #endregion


        #region Helpers

        /// <summary>
        /// Resolves the ID that the quest points at. Building quests use GoToTarget. Troop quests
        /// use the unit list for the parsed combat class, indexed by tier. Research quests use the
        /// parsed research category. Anything else, or an unparsable troop stat, gives
        /// DataID.Invalid.
        /// </summary>
        public DataID GetTargetDataID()
        {
            if (QuestData.Category == ReservedDataID.QuestCategoryBuildings)
            {
                return QuestData.GoToTarget;
            }
            else if (QuestData.Category == ReservedDataID.QuestCategoryTroopTraining)
            {
                CombatClass combatClass = new CombatClass();
                int troopTier = 0;
                if (QuestData.ParseStatForTrainingTroopType(out combatClass, out troopTier))
                {
                    IList<DataID> unitData = ServiceProvider.Current.GetRequiredService<TroopLookupService>().GetUnitIDsForCombatClass(combatClass);
                    // The tier is used directly as a list index. For example, tier 2 picks the
                    // third unit ID, and a tier beyond the list throws.
                    return unitData[troopTier];
                }
                else
                {
                    return DataID.Invalid;
                }
            }
            else if (QuestData.Category == ReservedDataID.QuestCategoryResearch)
            {
                return QuestData.ParseStatForResearchCategory();
            }
            else
            {
                return DataID.Invalid;
            }
        }

        #endregion

        /// <summary>
        /// Returns false and sets targetAmount to 0 when the quest's StatGoal is not an integer.
        /// </summary>
        public bool GetTargetValue( out int targetAmount )
        {
            return int.TryParse( questData.StatGoal, out targetAmount );
        }
    }

    #region RallyEvents

    /// <summary>
    /// Event for rally creation
    /// </summary>
    [FeedServiceClient.FeedEventData("rally_create"), Newtonsoft.Json.JsonObject( Newtonsoft.Json.MemberSerialization.OptIn )]
    public class RallyCreateEvent : FeedServiceClient.FeedEventData
    {
        /// <summary>
        /// Exposes the event type inherited from the base feed event; the attribute on this class
        /// registers it under "rally_create".
        /// </summary>
        public string Type
        {
            get
            {
                return EventType;
            }
        }

        /// <summary>
        /// With opt-in serialization only attributed members are read. Json.NET fills the private
        /// setter from the "march_id" field.
        /// </summary>
        [Newtonsoft.Json.JsonProperty( "march_id" )]
        public  long MarchID
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Event for rally destruction
    /// </summary>
    [FeedServiceClient.FeedEventData("rally_destroy"), Newtonsoft.Json.JsonObject( Newtonsoft.Json.MemberSerialization.OptIn )]
    public class RallyDestroyEvent : FeedServiceClient.FeedEventData
    {
        /// <summary>
        /// Same shape as RallyCreateEvent, registered for "rally_destroy".
        /// </summary>
        public string Type
        {
            get
            {
                return EventType;
            }
        }

        /// <summary>
        /// The march ID is read from "march_id" through the private setter.
        /// </summary>
        [Newtonsoft.Json.JsonProperty( "march_id" )]
        public  long MarchID
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Event for rally engage
    /// </summary>
    [FeedServiceClient.FeedEventData("rally_engage"), Newtonsoft.Json.JsonObject( Newtonsoft.Json.MemberSerialization.OptIn )]
    public class RallyEngageEvent : FeedServiceClient.FeedEventData
    {
        /// <summary>
        /// Same shape as RallyCreateEvent, registered for "rally_engage".
        /// </summary>
        public string Type
        {
            get
            {
                return EventType;
            }
        }

        /// <summary>
        /// The march ID is read from "march_id" through the private setter.
        /// </summary>
        [Newtonsoft.Json.JsonProperty( "march_id" )]
        public  long MarchID
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Event for joining a rally.
    /// </summary>
    [FeedServiceClient.FeedEventData("rally_join"), Newtonsoft.Json.JsonObject( Newtonsoft.Json.MemberSerialization.OptIn )]
    public class RallyJoinEvent : FeedServiceClient.FeedEventData
    {
        /// <summary>
        /// Same shape as RallyCreateEvent, registered for "rally_join".
        /// </summary>
        public string Type
        {
            get
            {
                return EventType;
            }
        }

        /// <summary>
        /// The march ID is read from "march_id" through the private setter.
        /// </summary>
        [Newtonsoft.Json.JsonProperty( "march_id" )]
        public  long MarchID
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Event for leaving a rally.
    /// </summary>
    [FeedServiceClient.FeedEventData("rally_leave"), Newtonsoft.Json.JsonObject( Newtonsoft.Json.MemberSerialization.OptIn )]
    public class RallyLeaveEvent : FeedServiceClient.FeedEventData
    {
        /// <summary>
        /// Same shape as RallyCreateEvent, registered for "rally_leave".
        /// </summary>
        public string Type
        {
            get
            {
                return EventType;
            }
        }

        /// <summary>
        /// The march ID is read from "march_id" through the private setter.
        /// </summary>
        [Newtonsoft.Json.JsonProperty( "march_id" )]
        public  long MarchID
        {
            get;
            private set;
        }
    }

    #endregion
}
