/*
 * Builds a quest completion notification, shown for 1.5 seconds, that fits the quest's rewards
 * into at most seven display slots. XP and currency rewards always keep their slots. When items
 * would overflow, the leading items are kept and the rest merge into one aggregate item whose
 * quantity is their sum.
 */
using GameClient;
using GameShared;
using Turbine;
using Turbine.Collections;
using UnityEngine;

public class QuestNotificationModel : NotificationModel
{
    private const int maxDisplayCount = 7;
    private const string aggregateItemName = "item_display_aggregate";
    private QuestModelEntry modelEntry;
    public QuestModelEntry ModelEntry
    {
        get { return modelEntry; }
        set { SetProperty(ref modelEntry, value, "ModelEntry"); }
    }

    private NotifyList<RewardItem> questRewardItems;
    public NotifyList<RewardItem> QuestRewardItems
    {
        get { return questRewardItems; }
        set { SetProperty(ref questRewardItems, value, "QuestRewardItems"); }
    }

    public QuestNotificationModel(QuestModelEntry entry)
    {
        ModelEntry = entry;
        Duration = 1.5f;

        int totalRewardsCount = ModelEntry.QuestRewardXPs.Count + ModelEntry.QuestRewardCurrencies.Count;
        // If everything fits, the entry's own item list is shown as is.
        if (totalRewardsCount + ModelEntry.QuestRewardItems.Count <= maxDisplayCount)
        {
            QuestRewardItems = ModelEntry.QuestRewardItems;
        }
        else
        {
            // Reserves one slot for the aggregate item.
            totalRewardsCount++; //this'll be used to show aggregate item count

            QuestRewardItems = new NotifyList<RewardItem>();

            // Example: 2 XP, 1 currency and 6 items total 9, which is over 7. The count becomes 4,
            // items 0 to 2 are shown, and items 3 to 5 merge into the aggregate, using all 7
            // slots.
            for (int i = 0; i < maxDisplayCount - totalRewardsCount; i++)
            {
                QuestRewardItems.Add(ModelEntry.QuestRewardItems[i]);
            }

            long mergedItemCount = 0;
            // Mathf.Max covers the case of more than six XP and currency rewards: the loop above
            // adds nothing, and every item is merged.
            for (int i = Mathf.Max(0, maxDisplayCount - totalRewardsCount); i < ModelEntry.QuestRewardItems.Count; i++)
            {
                mergedItemCount += modelEntry.QuestRewardItems[i].Quantity;
            }

            RewardItem aggregateItem = new RewardItem(StaticDataProvider.Get<ItemTable>().Get(DataID.GetOrCreate(aggregateItemName)), mergedItemCount, 0);
            QuestRewardItems.Add(aggregateItem);
        }
    }
}
