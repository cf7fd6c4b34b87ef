/*
 * Tracks in bindable IsBestowed whether one configured quest is currently bestowed. It listens for
 * QuestBestowed until the quest is bestowed, then switches to QuestCompleted. On completion it
 * sets false and stops listening, so a later re-bestow is not seen. Awake checks the current state
 * right after subscribing, which covers a quest that is already bestowed.
 */
using GameClient;
using GameShared;
using Turbine;
using Turbine.Logging;
using Turbine.Unity;
using UnityEngine;

public class IsQuestBestowed : NotificationMonoBehaviour
{
    [SerializeField]
    private string quest;
    private DataID questDID = DataID.Invalid;
    private QuestModel questModel = null;
    private Turbine.Logging.ILogger log;

    private bool isBestowed;
    public bool IsBestowed
    {
        get
        {
            return isBestowed;
        }

        set
        {
            // Handlers are swapped only when SetProperty reports a change to true, which moves
            // listening from bestow to completion.
            if(SetProperty(ref isBestowed, value))
            {
                if(IsBestowed)
                {
                    questModel.QuestBestowed -= QuestModel_QuestBestowed;
                    questModel.QuestCompleted += QuestModel_QuestCompleted;
                }
            }
        }
    }

    void Awake()
    {
        log = LogManager.GetLogger<IsQuestBestowed>();

        questDID = GameShared.DataID.GetOrCreate(quest);

        if (GameShared.StaticDataProvider.Get<GameShared.QuestTable>().Get(questDID) == null)
        {
            log.Error(string.Format("Quest provided for IsQuestBestowed [{0}] is not in the quest table", quest));
            return;
        }

        questModel = Turbine.ServiceProvider.Current.GetRequiredService<QuestModel>();
        questModel.QuestBestowed += QuestModel_QuestBestowed;

        // An already bestowed quest turns true here and swaps the handlers straight away.
        CheckIfBestowed();
    }

    private void QuestModel_QuestBestowed(QuestModelEntry quest)
    {
        if (quest.QuestDID == questDID)
        {
            IsBestowed = true;
        }
    }

    void QuestModel_QuestCompleted(QuestModelEntry quest)
    {
        if(quest.QuestDID == questDID)
        {
            IsBestowed = false;
            // Once completed, no quest-model handler remains attached, so the value stays false.
            questModel.QuestCompleted -= QuestModel_QuestCompleted;
        }
    }

    private void CheckIfBestowed()
    {
        IsBestowed = questModel.IsBestowed(questDID);
    }

    protected override void OnDestroy()
    {
        questModel.QuestBestowed -= QuestModel_QuestBestowed;
        questModel.QuestCompleted -= QuestModel_QuestCompleted;
    }
}
