/*
 * Shared base for level-up reward panels. It holds bindable level, quest, power and XP values,
 * stores the quest passed to Initialize, and exposes a Collect command.
 */
using GameShared;
using Turbine;
using Turbine.ComponentModel;

public abstract class LevelUpPanelView : GameClient.PanelView, IInitializable
{
    private int level;
    public int Level
    {
        get { return level; }
        set { this.SetProperty(ref level, value, "Level"); }
    }

    private GameClient.QuestModelEntry quest;
    public GameClient.QuestModelEntry Quest
    {
        get { return quest; }
        set { this.SetProperty(ref quest, value, "Quest"); }
    }

    private double powerChange;
    public double PowerChange
    {
        get { return powerChange; }
        set { this.SetProperty(ref powerChange, value, "PowerChange"); }
    }

    private long xpChange;
    public long XPChange
    {
        get { return xpChange; }
        set { this.SetProperty(ref xpChange, value, "XPChange"); }
    }

    private ICommand collectCommand;
    public ICommand CollectCommand
    {
        get
        {
            if (this.collectCommand == null)
            {
                // Created on first access and reused after that, so every binding gets the same
                // command instance.
                this.collectCommand = new RelayCommand(arg => Collect());
            }
            return this.collectCommand;
        }
    }

    /// <summary>
    /// The panel is opened with the quest whose reward it shows; subclasses fill in the rest.
    /// </summary>
    public virtual void Initialize(object arg, object panelType)
    {
        // The cast yields null for any argument that is not a QuestModelEntry.
        this.Quest = arg as GameClient.QuestModelEntry;
    }

    private void Collect()
    {
        // Collecting closes the top feedback panel and, when the quest is flagged for it, asks for
        // an app rating.
        GameClient.PanelViewService.Current.FeedbackStack.PopPanel();

        if(Quest.QuestData.TriggersAppRating)
        {
            GameClient.RateAppModel.Current.TriggerAppRating("reward_moment");
        }
    }

}
