/*
 * Dialog for recalling a march early, with either a recall item or gold. Initialize takes the
 * march and whether the player owns its rally, which picks the rally or normal recall item and
 * that item's gold cost. Each frame the dialog updates its progress and closes once the march is
 * gone or its state time has run out. It also closes when MarchState is set to anything but
 * MARCHING. Both recall paths close the dialog first, send the request and, on success, update
 * inventory, marches and, for a rally march, its rally.
 */
using GameClient;
using GameShared;
using GameShared.Map;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;
using Turbine.Unity;
using Turbine.Unity.Bindings;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This panel must be initialized before showing.
/// </summary>

public class MarchRecallDialog : NotificationMonoBehaviour, IInitializable
{
    MarchResponseObject marchObject;
    bool isRallyRecall;
    string marchState;
    ItemModelEntry recallItem;
    float progressRatio;
    int storeItemCost;
    ICommand recallItemCommand;  

    /// <summary>
    /// arg must be a MarchResponseObject: another type fails the cast, and a null arg throws on the
    /// IsRallyOwner read.
    /// </summary>
    public void Initialize(object arg, object panelType)
    {
        MarchObject = (MarchResponseObject)arg;
        IsRallyRecall = MarchObject.IsRallyOwner;
    }

    public MarchResponseObject MarchObject
    {
        get { return marchObject; }
        set { SetProperty(ref marchObject, value); }
    }

    public bool IsRallyRecall
    {
        get { return isRallyRecall; }
        set
        {
            SetProperty(ref isRallyRecall, value);

            // Setting the flag, even to its current value, recomputes the item entry and the gold
            // cost; the cost is the item's GoldConversion truncated to int.
            var itemDID = IsRallyRecall ? ReservedDataID.RallyRecallItem : ReservedDataID.RecallItem;
            RecallItem = ItemModel.Current.GetOrCreateItemEntry(itemDID);
            StoreItemCost = (int)StaticDataProvider.Get<ItemTable>().Get(itemDID.ID).GoldConversion;
        }
    }

    public string MarchState
    {
        get { return marchState; }
        set
        {
            SetProperty(ref marchState, value);

            // Only a dialog that is active in the hierarchy closes itself, so a state set while it
            // is hidden is just stored.
            if (this.gameObject.activeInHierarchy &&
                MarchState != "MARCHING")
            {
                PanelViewService.Current.PanelViewQueue.ClosePanel();
            }
        }
    }

    public ItemModelEntry RecallItem
    {
        get { return recallItem; }
        set { SetProperty(ref recallItem, value); }
    }

    public float ProgressRatio
    {
        get { return progressRatio; }
        set { SetProperty(ref progressRatio, value); }
    }

    public int StoreItemCost
    {
        get { return storeItemCost; }
        set { SetProperty(ref storeItemCost, value); }
    }

    public ICommand RecallItemCommand
    {
        get
        {
            if (recallItemCommand == null)
                recallItemCommand = new RelayCommand(arg => RecallWithItem());
            return recallItemCommand;
        }
    }

    ICommand recallGoldCommand; 
    public ICommand RecallGoldCommand
    {
        get
        {
            if (recallGoldCommand == null)
                recallGoldCommand = new RelayCommand(arg => RecallWithGold());
            return recallGoldCommand;
        }
    }

    void Update()
    {
        if (this.MarchObject == null)
        {
            PanelViewService.Current.PanelViewQueue.ClosePanel(); // The march no longer exists so close the panel
        }
        else
        {
            // Same formula as the march progress bar: 100 s in state with 0 s left gives 1, which
            // closes the dialog.
            ProgressRatio = (float)(1.0 - (this.MarchObject.TimeUntilStateChange.TotalSeconds / this.MarchObject.TimeInState.TotalSeconds));

            if (this.ProgressRatio >= 1f)
            {
                PanelViewService currentPanelViewService = ServiceProvider.Current.GetRequiredService<PanelViewService>();
                currentPanelViewService.PanelViewQueue.ClosePanel();
            }
        }
    }

    /// <summary>
    /// Runs after a successful recall. It updates the inventory from the response, re-requests the
    /// player's marches and, for a rally march, passes the rally found by RallyMarchID to
    /// UpdateIfVisible.
    /// </summary>
    void UpdateCaches(ItemServiceClient.ItemRecallResponse response)
    {
        var inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
        inventoryCache.UpdateInventory(response.InventoryResult);
        MyMarchesCache.Current.GetMyMarchesDeferred();

        if (this.MarchObject.IsRallyMarch)
        {
            var rallyModel = ServiceProvider.Current.GetRequiredService<GameClient.Rallies.RallyModel>();
            var rally = rallyModel.GetRally(this.MarchObject.RallyMarchID);
            rallyModel.UpdateIfVisible(rally);
        }
    }

    void RecallWithItem()
    {
        // The dialog closes before the request, so a failure is reported through
        // CommonErrorHandler, not in this dialog.
        PanelViewService.Current.PanelViewQueue.ClosePanel();

        var itemService = ServiceProvider.Current.GetRequiredService<ItemServiceClient.ItemService>();

        itemService.RecallDeferred(MarchObject.id, IsRallyRecall, forGold: false)
            .Then(response => UpdateCaches(response))
            .Catch(exception => CommonErrorHandler.Handle(exception));
    }


    void RecallWithGold()
    {
        PanelViewService.Current.PanelViewQueue.ClosePanel();

        // When CanAffordCurrency rejects StoreItemCost in gold, the dialog is already closed and
        // no recall request is sent.
        if (!PurchaseUtils.CanAffordCurrency(ReservedDataID.CurrencyGold, StoreItemCost))
            return;

        var itemService = ServiceProvider.Current.GetRequiredService<ItemServiceClient.ItemService>();

        itemService.RecallDeferred(MarchObject.id, IsRallyRecall, forGold: true)
            .Then(response => UpdateCaches(response))
            .Catch(exception => CommonErrorHandler.Handle(exception));
    }
}
