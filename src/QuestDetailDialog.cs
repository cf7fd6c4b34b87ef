/*
 * Detail dialog for one quest entry received through Initialize. Assigning the entry starts a
 * details request when details have not yet arrived. The claim command sends a claim and closes
 * every queued panel.
 */
using GameClient;
using GameShared;
using Turbine;
using Turbine.Bindings;
using Turbine.Unity;

public class QuestDetailDialog : NotificationMonoBehaviour, IInitializable
{
    private QuestModelEntry modelEntry;
    public QuestModelEntry ModelEntry
    {
        get
        {
            return modelEntry;
        }
        set
        {
            SetProperty(ref modelEntry, value);

            if (!ModelEntry.HasGottenDetails)
            {
                // Started without waiting, so the bound view fills in when the entry's details
                // arrive.
                ModelEntry.GetDetailsDeferred();
            }
        }
    }

    public void Initialize(object arg, object panelType)
    {
        ModelEntry = (QuestModelEntry)arg;
    }

    private Turbine.ComponentModel.ICommand claimQuestCommand;
    public Turbine.ComponentModel.ICommand ClaimQuestCommand
    {
        get
        {
            if (claimQuestCommand == null)
            {
                claimQuestCommand = new Turbine.ComponentModel.RelayCommand((arg) => { ClaimQuest(); });
            }
            return claimQuestCommand;
        }
    }

    void ClaimQuest()
    {
        // The claim is not awaited, so panels clear before the server answers.
        QuestModel.Current.ClaimQuestDeferred(ModelEntry, 1, "detail_panel");
        PanelViewService.Current.PanelViewQueue.ClearPanels();
    }
}
