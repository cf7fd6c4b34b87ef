/*
 * Builds the confirmation for buying the shortfall of a required item with gold. On initialization
 * it compares the required quantity in ItemReq with the amount the player owns. It converts the
 * missing amount to gold through the currency model and formats the body text from those values.
 * The buy command purchases the store entry for that item, using whatever MissingQuantity holds
 * when the command runs.
 */
using GameClient.UI;
using Turbine;
using Turbine.ComponentModel;
using GameShared;
using Turbine.Threading.Deferrable;

namespace GameClient
{
    internal class PurchaseResourceDialogModel : ItemUseOrPurchaseDialogModel
    {
        private ItemQuantity itemReq;
        private long missingQuantity;
        private double goldCost;

        public override void Initialize(object arg, object panelType)
        {
            base.Initialize(arg, panelType);
            // This reads ItemReq, so ItemReq must already be set by the time initialization
            // reaches this line.
            UpdatePurchaseDialog();
        }

        public void UpdatePurchaseDialog()
        {
            var playerItemEntry = ServiceProvider.Current.GetRequiredService<ItemModel>().GetOrCreateItemEntry(ItemReq.Item);
            // For example, needing 10 while owning 3 gives 7. The result is not clamped, so owning
            // 12 of 10 gives -2.
            MissingQuantity = ItemReq.Quantity - playerItemEntry.Quantity;

            GoldCost = ServiceProvider.Current.GetRequiredService<CurrencyModel>().CurrencyToGold(ItemReq.Item, MissingQuantity);

            BodyText = string.Format(LocalizationService.Current.Get("PURCHASE_SPECIAL_ITEM_CONFIRM"),
                MissingQuantity,
                LocalizationService.Current.Get(ItemStaticData.Name),
                GoldCost);
        }

        public ItemQuantity ItemReq
        {
            get { return itemReq; }
            set { SetProperty(ref itemReq, value, "ItemReq"); }
        }

        public long MissingQuantity
        {
            get { return missingQuantity; }
            set { SetProperty(ref missingQuantity, value, "MissingQuantity"); }
        }

        public double GoldCost
        {
            get { return goldCost; }
            set { SetProperty(ref goldCost, value, "GoldCost"); }
        }

        public override ICommand ConfirmBuyCommand
        {
            get
            {
                if (this.confirmBuyCommand == null)
                {
                    // The store entry is looked up once, when the command is first built, so a
                    // later change to ItemReq does not change the item bought.
                    var storeItem = StaticDataProvider.Get<StoreItemTable>().GetEntryForItemDID(this.ItemReq.Item);
                    this.confirmBuyCommand = new PromiseCommand(arg =>
                    {
                        // The long shortfall is narrowed to int for the purchase call.
                        return PurchaseUtils.PurchaseItemDeferred(storeItem, (int)MissingQuantity);
                    });
                }

                return this.confirmBuyCommand;
            }
        }
    }
}
