/*
 * Exposes as bindable Amount the quantity that a configured quest grants of a configured reward.
 * Awake resolves both names to data IDs, checks the quest exists, and stops if the quest is not
 * currently bestowed. If the quest entry's details have not arrived, it waits for HasGottenDetails
 * to change before reading rewards. Amount stays 0 whenever any of these steps stops early or no
 * reward matches.
 */
using GameClient;
using System.ComponentModel;
using Turbine;
using Turbine.Logging;
using Turbine.Unity;
using UnityEngine;

public class GetQuestRewardAmount : NotificationMonoBehaviour
{
    [SerializeField]
    private string quest;
    [SerializeField]
    private string reward;

    private GameShared.DataID questDID = GameShared.DataID.Invalid;
    private GameShared.DataID rewardDID = GameShared.DataID.Invalid;
    private QuestModelEntry questEntry = null;
    private Turbine.Logging.ILogger log;

    private long amount = 0;
    public long Amount
    {
        get
        {
            return amount;
        }

        set
        {
            SetProperty(ref amount, value);
        }
    }

    void Awake()
    {
        log = LogManager.GetLogger<GetQuestRewardAmount>();

        questDID = GameShared.DataID.GetOrCreate(quest);
        rewardDID = GameShared.DataID.GetOrCreate(reward);

        // An unknown quest is logged and nothing else happens, so Amount stays 0.
        if(GameShared.StaticDataProvider.Get<GameShared.QuestTable>().Get(questDID) == null)
        {
            log.Error(string.Format("Quest provided for GetQuestRewardAmount [{0}] is not in the quest table", quest));
            return;
        }

        var questModel = Turbine.ServiceProvider.Current.GetRequiredService<QuestModel>();

        // Nothing re-checks later, so a quest bestowed after this object wakes leaves Amount at 0.
        if (!questModel.IsBestowed(questDID))
        {
            return;
        }

        questEntry = questModel.GetOrCreateQuestEntry(questDID);

        if (!questEntry.HasGottenDetails)
        {
            questEntry.PropertyChanged += QuestModelEntry_PropertyChanged;
        }
        else
        {
            UpdateAmount();
        }
    }

    private void QuestModelEntry_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "HasGottenDetails")
        {
            // Unsubscribed first so later property changes do not run the lookup again.
            questEntry.PropertyChanged -= QuestModelEntry_PropertyChanged;
            UpdateAmount();
        }
    }

    private void UpdateAmount()
    {
        // Currencies are searched first, then items, then experience, and the first reward whose
        // data ID matches sets Amount.
        foreach (var rewardCurrency in questEntry.QuestRewardCurrencies)
        {
            if (rewardCurrency.ItemStaticData.DID == rewardDID)
            {
                Amount = rewardCurrency.Quantity;
                return;
            }
        }

        foreach (var rewardItem in questEntry.QuestRewardItems)
        {
            if (rewardItem.ItemStaticData.DID == rewardDID)
            {
                Amount = rewardItem.Quantity;
                return;
            }
        }

        foreach (var rewardXP in questEntry.QuestRewardXPs)
        {
            if (rewardXP.ExperienceStaticData.DID == rewardDID)
            {
                Amount = rewardXP.Quantity;
                return;
            }
        }
    }
}
