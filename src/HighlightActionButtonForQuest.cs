/*
 * Shows a highlight on an action button when the quest model focuses a quest in this button's
 * category. For troop-training quests, the highlight appears only when the troop class parses and
 * the matching building is not already training. Training and research quests are also handed to
 * the button's PanelCommand as the target selector, so the opened panel starts on that target.
 * Listening starts in OnEnable and stops in OnDisable, which also hides the highlight.
 */
using Assets.Scripts.Services.City;
using GameClient;
using GameShared;
using UnityEngine;
using Combat = GameShared.Combat;

public class HighlightActionButtonForQuest : MonoBehaviour
{
    [SerializeField]
    private GameObject highlightObject;

    private PanelCommand panelCommand;
    private PlatformBase highlightBounce;
    public PlatformBase HighlightBounce
    {
        set
        {
            if (highlightBounce != value)
            {
                highlightBounce = value;

                // Automatically reset the highlight when the bounce changes.
                NoHighlight();
            }
        }
    }

    [SerializeField]
    private string categoryFilter = string.Empty;

    void Awake()
    {
        panelCommand = GetComponent<PanelCommand>();
    }
    void OnEnable()
    {
        if (panelCommand != null)
        {
            // Clears a target left from an earlier focus, so the panel opens without one until a
            // matching quest is focused.
            panelCommand.PanelOptions.ModelInitArg = null;
        }

        QuestModel.Current.QuestFocused += Highlight;
    }

    public void NoHighlight()
    {
        highlightObject.SetActive(false);        
    }

    public void Highlight(QuestModelEntry entry)
    {
        // Quests from other categories leave the current highlight state unchanged.
        if (DataID.GetOrCreate(this.categoryFilter) != entry.QuestData.Category)
        {
            return;
        }

        bool show = true;
        Combat.CombatClass classType = Combat.CombatClass.Invalid;
        int level;
        if (entry.QuestData.Category == ReservedDataID.QuestCategoryTroopTraining)
        {
            // A failed parse hides the highlight, and an Invalid class also falls into the default
            // case below.
            if (!entry.QuestData.ParseStatForTrainingTroopType(out classType, out level))
            {
                show = false;
                classType = Combat.CombatClass.Invalid;
            }

            BuildingModelEntry buildingEntry = null;
            // Each troop class maps to the highest-level building that trains it, e.g. MOUNTED
            // uses the Stable. If that building entry is null, show stays true; if it is found and
            // busy training, the highlight is hidden.
            switch (classType)
            {
                case Combat.CombatClass.INFANTRY:
                    buildingEntry = BuildingModel.Current.GetHighestLevelModelEntryForBuildingDID(ReservedDataID.Barracks);
                    break;
                case Combat.CombatClass.MOUNTED:
                    buildingEntry = BuildingModel.Current.GetHighestLevelModelEntryForBuildingDID(ReservedDataID.Stable);
                    break;
                case Combat.CombatClass.RANGED:
                    buildingEntry = BuildingModel.Current.GetHighestLevelModelEntryForBuildingDID(ReservedDataID.ArcheryRange);
                    break;
                case Combat.CombatClass.TRAP:
                    buildingEntry = BuildingModel.Current.GetHighestLevelModelEntryForBuildingDID(ReservedDataID.TrapMaker);
                    break;
                default:
                    show = false;
                    break;
            }

            if (buildingEntry != null)
            {
                show = !buildingEntry.IsTraining;
            }
        }

        highlightObject.SetActive(show);

        // The target is passed even when the highlight is hidden.
        if (entry.QuestData.Category == ReservedDataID.QuestCategoryTroopTraining || entry.QuestData.Category == ReservedDataID.QuestCategoryResearch)
        {
            PassTargetSelectorToPanel(entry);
        }
    }

    private void PassTargetSelectorToPanel(ITargetSelector selector)
    {
        if (this.panelCommand != null)
        {
            this.panelCommand.PanelOptions.ModelInitArg = selector;
        }
    }

    void OnDisable()
    {
        QuestModel.Current.QuestFocused -= Highlight;
        highlightObject.SetActive(false);
    }
}
