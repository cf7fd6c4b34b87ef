/*
 * Static helpers for gold checks and item purchases from the in-game store. PurchaseItemDeferred
 * checks affordability and sends a request priced in gold. On the Unity main thread it then
 * updates the inventory cache, shows a success message and records analytics. A failure shows a
 * server-error message and goes to the common error handler. Failed checks in CanAffordCurrency
 * and PurchaseItemDeferred open the currency offer panel.
 */
using GameClient;
using GameShared;
using InGameStoreServiceClient;
using System;
using System.Collections.Generic;
using Turbine;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

public class PurchaseUtils
{
    /// <summary>
    /// Opens the offer panel as a side effect whenever the cost cannot be covered.
    /// </summary>
    public static bool CanAffordCurrency(DataID type, long amount)
    {
        ItemQuantity cost = new ItemQuantity(type, amount);

        if (!ServiceProvider.Current.GetRequiredService<CurrencyModel>().CanAfford(cost))
        {
            HandleNotEnoughGold();
            return false;
        }

        return true;
    }

    /// <summary>
    /// Determines whether the item can be purchased based the current player gold amount.
    /// </summary>
    /// <returns>True if the item can be purchased; otherwise, false.</returns>
    /// <param name="item">The item to purchase.</param>
    /// <param name="quantity">The quantity to purchase.</param>
    public static bool CanAfford(StoreItemEntry item, long quantity)
    {
        long playerGold = ServiceProvider.Current.GetRequiredService<CurrencyModel>().GetOrCreateCurrencyEntry(ReservedDataID.CurrencyGold).quantity;
        // Example: Cost 50 and quantity 3 need at least 150 gold.
        return playerGold >= item.Cost * quantity;
    }

    public static bool CanAfford(Item item, long quantity)
    {
        long playerGold = ServiceProvider.Current.GetRequiredService<CurrencyModel>().GetOrCreateCurrencyEntry(ReservedDataID.CurrencyGold).quantity;
        return playerGold >= CalculateGoldCost(item, quantity);
    }

    static long CalculateGoldCost(Item item, long quantity)
    {
        // Unit gold cost is GoldConversion raised to GoldConversionExponent, multiplied by
        // quantity and truncated to a long. Example: 10^2 × 3 = 300.
        return (long)(Math.Pow(item.GoldConversion, item.GoldConversionExponent) * quantity);
    }

    /// <summary>
    /// Purchases an item and shows the purchase dialog.
    /// </summary>
    /// <param name="item">The item to purchase.</param>
    /// <param name="quantity">The quantity to purchase.</param>
    /// <param name="autoConsume">Should we automatically consume the item after purchase? Defaults to <code>false</code>.</param>
    /// <returns>A Promise.</returns>
    public static IPromise PurchaseItemDeferred(StoreItemEntry item, long quantity, bool autoConsume = false)
    {
        // No request is sent; the caller gets an already failed promise after the offer panel
        // opens.
        if (!CanAfford(item, quantity))
        {
            HandleNotEnoughGold();
            return Promise.FromException(new InvalidOperationException("Not enough gold."));
        }

        var log = LogManager.GetLogger<PurchaseUtils>();

        log.Info("PurchaseItem: attempting to purchase {0} of store item {1} for {2} {3}", quantity, item, item.Cost, ReservedDataID.CurrencyGold);

        // The price sent with the request is gold only, matching the check above.
        Dictionary<DataID, long> currencyCost = new Dictionary<DataID, long>
                {
                    { GameShared.ReservedDataID.CurrencyGold, item.Cost * quantity }
                };
        IUnityTaskScheduler mainThread = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
        InGameStoreService inGameStoreService = ServiceProvider.Current.GetRequiredService<InGameStoreService>();
        var deferred = inGameStoreService.RequestPurchaseDeferred(item.DID, (int)quantity, currencyCost, autoConsume);
        // Passing the main-thread scheduler makes the success handler run where Unity objects may
        // be touched.
        return deferred.Then(
            mainThread,
            (InventoryResponse purchaseResponse) =>
            {
                var gameData = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                gameData.UpdateInventory(purchaseResponse);

                Item itemData = StaticDataProvider.Get<ItemTable>().Get(item.Item);

                DialogUtils.CreateCookie(LocalizationService.Current.Get("SUCCESS", true),
                    string.Format(LocalizationService.Current.Get("BOUGHT_ITEM", true), LocalizationService.Current.Get(item.Item.Name.ToUpper(), true)),
                    DialogUtils.CookieType.FAST,
                    itemData.SpriteName);

                //Analytic Event alert
                try
                {
                    // Auto-consumed purchases are reported as immediate, others as going to
                    // inventory.
                    BuyItemType buyItemType = autoConsume ? BuyItemType.immediate : BuyItemType.inventory;
                    AnalyticEventUtils.BuyItem(item, quantity, autoConsume, buyItemType);
                }
                catch (Exception ex)
                {
                    // An analytics failure is only logged, so it does not escape the success
                    // handler.
                    LogManager.GetLogger<PurchaseUtils>().Error("Analytics event failed: {0}", ex.Message);
                }

                log.Info("PurchaseItem: success");
            }).Catch(exc =>
                {
                    // Any failure reaching Catch shows a generic server-error message before the
                    // common handler runs.
                    DialogUtils.CreateCookie(LocalizationService.Current.Get("ID_ERR_SERVERERROR_TITLE", true),
                        LocalizationService.Current.Get("ID_ERR_SERVERERROR_DESC", true),
                        DialogUtils.CookieType.MED,
                        string.Empty);
                    log.Error("GetItem: failed: {0}", exc);
                    CommonErrorHandler.Handle(exc);
                });
    }

    public static void HandleNotEnoughGold()
    {
        MtxOfferModel.Current.ShowMtxPanel();
    }

    public static void GoToGoldStore()
    {
        PanelOptions options = new PanelOptions();
        options.panelType = GameClient.PanelType.GoldStore;
        ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.PushPanelDeferred(options);
    }

    /// <summary>
    /// Returns the unit gold cost rounded up, e.g. 1.5^2 = 2.25 gives 3, and returns 0 for an item
    /// not in the table.
    /// </summary>
    public static int GetCostFromItemTable(long itemDataID)
    {
        var itemInfo = StaticDataProvider.Get<GameShared.ItemTable>().Get(itemDataID);
        if (itemInfo == null)
        {
            return 0;
        }

        return (int)Math.Ceiling(Math.Pow(itemInfo.GoldConversion, itemInfo.GoldConversionExponent));
    }
}
