/*
 * Row model for one required item and quantity: it tracks whether the player has enough and offers
 * a command to get more. Setting ItemReq looks up the item's static data and sets IsMet. Items
 * whose default bag is the wallet bag are checked by the currency model, and all others by the
 * item model. GoToResourcePanel uses the same split: wallet items open the resources panel on the
 * stack, and other items queue a prepared purchase dialog.
 */
using GameShared;
using Turbine;
using Turbine.ComponentModel;

public class ItemRequirementEntry : NotificationObject
{
    private ItemQuantity itemReq;
    public ItemRequirementEntry()
    {

    }

    public ItemQuantity ItemReq
    {
        get { return itemReq; }
        set
        {
            // The lookups below run on every assignment, even when the value has not changed.
            SetProperty(ref itemReq, value);
            ItemStaticData = StaticDataProvider.Get<ItemTable>().Get(ItemReq.Item);
            // The wallet bag marks currencies, which the currency model checks instead of the item
            // model.
            if (ReservedDataID.WalletBag.Equals(ItemStaticData.DefaultBag))
            {
                // IsMet is evaluated only at assignment, so it does not follow later balance
                // changes until ItemReq is set again.
                IsMet = ServiceProvider.Current.GetRequiredService<GameClient.CurrencyModel>().CanAfford(ItemReq);
            }
            else
            {
                IsMet = ServiceProvider.Current.GetRequiredService<ItemModel>().CanAfford(ItemReq);
            }
        }
    }

    private Item itemStaticData;
    public Item ItemStaticData
    {
        get { return itemStaticData; }
        set
        {
            SetProperty(ref itemStaticData, value);
        }
    }

    private bool isMet;
    public bool IsMet
    {
        get { return isMet; }
        set
        {
            SetProperty(ref isMet, value);
        }
    }

    private ICommand goToResourcePanelCommand;
    public ICommand GoToResourcePanelCommand
    {
        get
        {
            if (null == goToResourcePanelCommand)
            {
                goToResourcePanelCommand = new Turbine.ComponentModel.RelayCommand(arg => GoToResourcePanel());
            }
            return goToResourcePanelCommand;
        }
    }

    public void GoToResourcePanel()
    {
        GameClient.PanelOptions panelOptions = new GameClient.PanelOptions();
        if (ReservedDataID.WalletBag.Equals(ItemStaticData.DefaultBag))
        {
            panelOptions.panelType = GameClient.PanelType.ResourcesPanel;
            // The resources panel receives the required item's DID as its data context.
            panelOptions.DataContext = ItemReq.Item;
            ServiceProvider.Current.GetRequiredService<GameClient.PanelViewService>().PanelViewStack.PushPanelDeferred(panelOptions);
        }
        else
        {
            var purchaseResourceDialog = new GameClient.PurchaseResourceDialogModel();
            purchaseResourceDialog.ItemReq = ItemReq;
            purchaseResourceDialog.ItemStaticData = ItemStaticData;
            // Called after both ItemReq and ItemStaticData are set, since the dialog is updated
            // from them.
            purchaseResourceDialog.UpdatePurchaseDialog();
            panelOptions.panelType = GameClient.PanelType.PurchaseResourceDialog;
            panelOptions.DataContext = purchaseResourceDialog;
            // The purchase dialog is enqueued on the panel queue, while the resources panel above
            // is pushed onto the panel stack.
            ServiceProvider.Current.GetRequiredService<GameClient.PanelViewService>().PanelViewQueue.EnqueuePanel(panelOptions);
        }
    }

    private bool highlightRow;
    public bool HighlightRow
    {
        get { return highlightRow; }
        set
        {
            SetProperty(ref highlightRow, value);
        }
    }
}
