using GameClient;
using Turbine.Collections;

/// <summary>
/// Notice that an in-app purchase of a store offer went through: the offer, the gold it granted
/// and the items it gave.
/// </summary>
public class IAPNotificationModel : GameClient.NotificationModel, IRewardNotificationModel
{
    public IAPNotificationModel(MtxOfferModel.StoreDisplayOfferData offerData)
    {
        OfferData = offerData;
        RewardedGoldQuantity = offerData.RewardedGoldQuantity;

        if (offerData.RewardedItems != null)
        {
            RewardItems = new NotifyList<RewardItem>();
            foreach (MtxOfferModel.StoreDisplayItemData itemData in offerData.RewardedItems)
            {
                RewardItems.Add(new RewardItem(itemData.Item, itemData.Quantity, itemData.Level));
            }
        }
    }

    public MtxOfferModel.StoreDisplayOfferData OfferData { get; private set; }

    public long RewardedGoldQuantity { get; private set; }

    public NotifyList<RewardCurrency> RewardCurrencies { get; set; }

    public NotifyList<RewardItem> RewardItems { get; set; }

    public NotifyList<RewardXP> RewardXPs { get; set; }
}
