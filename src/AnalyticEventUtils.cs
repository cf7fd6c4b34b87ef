/*
 * Builds analytics events for player actions, purchases, sessions and profiler data, filling each
 * one from its arguments, the models and services resolved from the service provider, static data
 * tables and server responses. Every event is sent through SendEvent, which stamps the event name
 * from its runtime type and logs its own failures. Most public methods also wrap their work in a
 * try/catch that logs through LogAnalyticsError, so a failure drops one event instead of reaching
 * the caller. Timed flows are split in two: a Prepare call builds the event before the request and
 * returns null if building throws, and a Finalize call adds times from the response and sends it.
 * Shared helpers sum costs, collect boost values, build reward and wallet maps, and hand out a
 * process-wide dedupe index under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GameClient;
using GameShared;
using GameShared.Combat;
using Turbine.Diagnostics;
using Turbine.Logging;
using FulfillServiceClient;
using ItemServiceClient;
using HealingServiceClient;
using MarchServiceClient;
using ServiceClients.Shared;
using Turbine.Client;
using Turbine.Collections;
using Turbine.Json;
using Turbine.Mgp.Accounts;
using Turbine.Mgp.LogUpload;
using Turbine.Mgp.SupportTickets;
using Turbine.Net.WebSockets;
using Turbine.Resources;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Turbine.Unity;
using Turbine.Unity.Styling;
using Turbine.WebUtils;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using GameClient.Rallies;
using GameClient.Allegiance;
using GameShared.Map;
using Turbine;
using Turbine.Game;
using GameShared.Player;
using AllegianceServiceClient;
using AppInfo;
using UnityEngine.Purchasing;
using ServiceClients.Offer.Response;
using Turbine.Text;
using Turbine.Unity.Bindings;
using static Turbine.Guard;
using Item = GameShared.Item;

/// <summary>
/// The common properties defined in the analytics spec that are either injected from GameClient first
/// or that are not really abstract-able per analytics event
/// </summary>
public static class AnalyticEventUtils
{
    // OS Values
    private const string apple = "Apple";
    
    /// <summary>
    /// Device-type labels. RatingPromptOpen chooses among apple, android and editor by platform,
    /// while FeedFailed and the launch, enter and authentication events always write android.
    /// </summary>
    private const string android = "Android";

    private const string editor = "Editor";

    // Dedupe

    /// <summary>
    /// The 'zero' value of the dedupe index. Will always start out at this value when the game launches
    /// </summary>
    private const short StartingDedupeCountValue = 0;

    /// <summary>
    /// Maximum index value we reach (must equal short.MinValue). At this point the dedupe index is reset back to start when we issue a new index
    /// </summary>
    private const short FinalDedupeCountValueInSequence = short.MinValue;

    /// <summary>
    /// Lockpad object for synchronization of dedupe index retrieval and increment performed in a thread-safe static method
    /// </summary>
    private static readonly object DedupeIncrementLockObj = new object();

    /// <summary>
    /// This is the epoch date time for analytics. Currently Jan 1, 1970.
    /// </summary>
    public static readonly DateTime AnalyticsEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// The next dedupe index to hand out. It is read and changed only inside the lock in
    /// RetrieveAndIncrementDedupeIndex, and it restarts at zero whenever the process starts.
    /// </summary>
    private static short currentDedupeCount = StartingDedupeCountValue;
    
    /// <summary>
    /// Resolves the "Analytics" logger again on every access rather than keeping it in a field.
    /// </summary>
    private static ILogger Log
    {
        get { return LogManager.GetLogger("Analytics"); }
    }

    /// <summary>
    /// Resolved from the current service provider on every access; FeedFailed uses it to run its
    /// work through Deferred.Start.
    /// </summary>
    private static IUnityTaskScheduler UnityTaskScheduler
    {
        get { return ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>(); }
    }

    /// <summary>
    /// Called to pass through an analytic event to the GameClient. It will automatically set the event name on the event with
    /// analyticEvent.EventName.
    /// </summary>
    private static void SendEvent(IAnalyticEvent analyticEvent)
    {
        try
        {
            // EventName is always overwritten with the runtime class name, so a value set by the
            // caller is lost; a RallyJoin event goes out as "RallyJoin". Failures in resolving the
            // AnalyticsManager or in its SendEvent are caught and logged here, so they never reach
            // the caller's own catch block.
            analyticEvent.EventName = analyticEvent.GetType().Name;
            AnalyticsManager am = ServiceProvider.Current.GetRequiredService<AnalyticsManager>();
            am.SendEvent(analyticEvent);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("SendEvent", ex);
        }
    }

    /// <summary>
    /// Milliseconds from the Unix epoch to the given time, truncated toward zero by the cast: one
    /// and a half seconds after the epoch gives 1500, and a time before the epoch gives a negative
    /// number. DateTime.Subtract works on raw ticks and does not convert the Kind of its argument,
    /// so callers pass UTC times for a UTC-based result.
    /// </summary>
    public static long ConvertToMillisSinceEpoch(DateTime dateTime)
    {
        return (long) (dateTime.Subtract(AnalyticsEpoch).TotalMilliseconds);
    }

    /// <summary>
    /// Formats the common event fields as one "Label[value]" line each for display in logs.
    /// AppendFormat writes a null argument as empty text, so null fields show as empty brackets;
    /// user_id gets an explicit empty-string fallback as well.
    /// </summary>
    public static string CommonDataToString(ICommonEventData analyticEvent)
    {
        StringBuilder analyticEventSb = new StringBuilder();

        analyticEventSb.AppendFormat("UserID[{0}]\n", analyticEvent.user_id ?? string.Empty);
        analyticEventSb.AppendFormat("ClientDatime[{0}]\n", analyticEvent.client_timestamp);
        analyticEventSb.AppendFormat("Keep Level[{0}]\n", analyticEvent.keep_level);
        analyticEventSb.AppendFormat("Lord Level[{0}]\n", analyticEvent.lord_level);
        analyticEventSb.AppendFormat("VIP Level[{0}]\n", analyticEvent.player_vip_level);
        analyticEventSb.AppendFormat("VIP Active[{0}]\n", analyticEvent.vip_active);
        analyticEventSb.AppendFormat("Player Power[{0}]\n", analyticEvent.player_power);
        analyticEventSb.AppendFormat("Dedupe Index[{0}]\n", analyticEvent.dedupe_index);
        analyticEventSb.AppendFormat("Seat of Power[{0}]\n", analyticEvent.sop_name);
        analyticEventSb.AppendFormat("Build Version[{0}]\n", analyticEvent.build_version);
        analyticEventSb.AppendFormat("Data Version[{0}]\n", analyticEvent.data_version);
        analyticEventSb.AppendFormat("Loc X[{0}]\n", analyticEvent.loc_x);
        analyticEventSb.AppendFormat("Loc Y[{0}]\n", analyticEvent.loc_y);
        analyticEventSb.AppendFormat("Loc K[{0}]\n", analyticEvent.loc_k);

        return analyticEventSb.ToString();
    }

    /// <summary>
    /// Formats the shared march fields as "name=[value]" lines, in the same order as the interface
    /// fields are filled by UpdateMarchStartWithCommonMarchData.
    /// </summary>
    public static string CommonMarchDataToString(ICommonMarchEventData analyticEvent)
    {
        StringBuilder analyticEventSb = new StringBuilder();

        analyticEventSb.AppendFormat("march_iid=[{0}]\n", analyticEvent.march_iid);
        analyticEventSb.AppendFormat("destination_x=[{0}]\n", analyticEvent.destination_x);
        analyticEventSb.AppendFormat("destination_y=[{0}]\n", analyticEvent.destination_y);
        analyticEventSb.AppendFormat("destination_defname=[{0}]\n", analyticEvent.destination_defname);
        analyticEventSb.AppendFormat("sop_shield=[{0}]\n", analyticEvent.sop_shield);
        analyticEventSb.AppendFormat("march_distance=[{0}]\n", analyticEvent.march_distance);
        analyticEventSb.AppendFormat("march_speed=[{0}]\n", analyticEvent.march_speed);
        analyticEventSb.AppendFormat("march_type=[{0}]\n", analyticEvent.march_type);
        analyticEventSb.AppendFormat("destination_iid=[{0}]\n", analyticEvent.destination_iid);
        analyticEventSb.AppendFormat("destination_level=[{0}]\n", analyticEvent.destination_level);
        analyticEventSb.AppendFormat("destination_keep_level=[{0}]\n", analyticEvent.destination_keep_level);
        analyticEventSb.AppendFormat("group_allegiance=[{0}]\n", analyticEvent.group_allegiance);
        analyticEventSb.AppendFormat("march_capacity=[{0}]\n", analyticEvent.march_capacity);
        analyticEventSb.AppendFormat("marching_total=[{0}]\n", analyticEvent.marching_total);
        // The troop map is rendered by Stringify below a bare header line instead of inside
        // brackets, so it can span several lines of output.
        analyticEventSb.AppendFormat("marching_troops=\n{0}\n", analyticEvent.marching_troops.Stringify());
        analyticEventSb.AppendFormat("march_start_ts=[{0}]\n", analyticEvent.march_start_ts);
        analyticEventSb.AppendFormat("march_end_ts=[{0}]\n", analyticEvent.march_end_ts);
        analyticEventSb.AppendFormat("buff_marching_speed=[{0}]\n", analyticEvent.buff_marching_speed);
        analyticEventSb.AppendFormat("buff_marching_capacity=[{0}]\n", analyticEvent.buff_marching_capacity);
        analyticEventSb.AppendFormat("stamina_consumed=[{0}]\n", analyticEvent.stamina_consumed);
        analyticEventSb.AppendFormat("stamina_available=[{0}]\n", analyticEvent.stamina_available);

        return analyticEventSb.ToString();
    }

    /// <summary>
    /// Formats the cost and paid fields that FindCosts fills, as "name=[value]" lines; the
    /// cost_item and paid_item maps are rendered by Stringify below bare header lines.
    /// </summary>
    public static string CommonCostDataToString(IAnalyticCost analyticCostEvent)
    {
        StringBuilder analyticEventSb = new StringBuilder();

        analyticEventSb.AppendFormat("cost_curr_food=[{0}]\n", analyticCostEvent.cost_curr_food);
        analyticEventSb.AppendFormat("cost_curr_wood=[{0}]\n", analyticCostEvent.cost_curr_wood);
        analyticEventSb.AppendFormat("cost_curr_stone=[{0}]\n", analyticCostEvent.cost_curr_stone);
        analyticEventSb.AppendFormat("cost_curr_iron=[{0}]\n", analyticCostEvent.cost_curr_iron);
        analyticEventSb.AppendFormat("cost_curr_gold=[{0}]\n", analyticCostEvent.cost_curr_gold);
        analyticEventSb.AppendFormat("cost_item\n{0}\n", analyticCostEvent.cost_item.Stringify());
        analyticEventSb.AppendFormat("paid_curr_food=[{0}]\n", analyticCostEvent.paid_curr_food);
        analyticEventSb.AppendFormat("paid_curr_wood=[{0}]\n", analyticCostEvent.paid_curr_wood);
        analyticEventSb.AppendFormat("paid_curr_stone=[{0}]\n", analyticCostEvent.paid_curr_stone);
        analyticEventSb.AppendFormat("paid_curr_iron=[{0}]\n", analyticCostEvent.paid_curr_iron);
        analyticEventSb.AppendFormat("paid_curr_freegold=[{0}]\n", analyticCostEvent.paid_curr_freegold);
        analyticEventSb.AppendFormat("paid_curr_paidgold=[{0}]\n", analyticCostEvent.paid_curr_paidgold);
        analyticEventSb.AppendFormat("paid_item\n{0}\n", analyticCostEvent.paid_item.Stringify());

        return analyticEventSb.ToString();
    }

    #region EVENTS

    /// <summary>
    /// Fills the device fields and sends through the Unity task scheduler. Because the work is
    /// deferred, exceptions thrown inside it surface after this method has returned and are handled
    /// by the Catch continuation rather than by a try block; device_type is always the android
    /// label here.
    /// </summary>
    public static void FeedFailed(FeedFailure feedFailureEvent)
    {
        Deferred.Start(UnityTaskScheduler, () =>
        {
            feedFailureEvent.device_os = SystemInfo.operatingSystem;
            feedFailureEvent.device_type = android;
            SendEvent(feedFailureEvent);
        }).Catch(ex => LogAnalyticsError("FeedFailed", ex));
    }

    public static void ButtonPressed(ButtonPress buttonPressEvent)
    {
        try
        {
            SendEvent(buttonPressEvent);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("ButtonPressed", ex);
        }
    }

    public static void PauseApplication()
    {
        try
        {
            SendEvent(new ApplicationPaused());
        }
        catch (Exception ex)
        {
            LogAnalyticsError("PauseApplication", ex);
        }
    }

    /// <summary>
    /// Battery level and volume are read at send time and overwrite any values the caller put on
    /// the event.
    /// </summary>
    public static void Heartbeat(ApplicationHeartbeat applicationHeartbeatEvent)
    {
        try
        {
            applicationHeartbeatEvent.BatteryLevel = DeviceInfo.GetDeviceBattery();
            applicationHeartbeatEvent.DeviceVolume = DeviceInfo.GetDeviceVolume();
            SendEvent(applicationHeartbeatEvent);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("Heartbeat", ex);
        }
    }

    public static void ScenePerformance(ApplicationScenePerformance scenePerformanceEvent)
    {
        try
        {
            SendEvent(scenePerformanceEvent);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("ScenePerformance", ex);
        }
    }

    /// <summary>
    /// Building Construction upgrade event. This call assumes that it is being called sometime after the request is made.
    /// This is so that it can calculate how long the last construction was taken for in the building.
    /// </summary>
    public static void BuildingConstructionUpgrade(DataID buildingBag, long buildingIID, long instantCost, int nextLevel, InventoryResponse inventoryResponse)
    {
        // The upgraded building is looked up by its instance id in the response, so the response
        // must contain it; if the lookup yields null, the dereference inside BuildingConstruction
        // throws and is logged there under "BuildingConstruction" instead of here.
        try
        {
            InventoryItem buildingItem = inventoryResponse.GetInventoryItem(buildingIID);
            BuildingConstruction(buildingItem, buildingBag, instantCost, nextLevel, inventoryResponse);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("BuildingConstructionUpgrade", ex);
        }
    }

    /// <summary>
    /// Building construction new event.
    /// </summary>
    public static void BuildingConstructionCreate(DataID buildingBag, long slot, long instantCost, int nextLevel, InventoryResponse inventoryResponse)
    {
        // A newly placed building has no instance id known to the caller, so it is found by player
        // id, bag name and slot in the response. PlayerId.Value throws when the account has no
        // player id yet, and the catch then logs under "BuildingConstructionCreate".
        try
        {
            var at = ServiceProvider.Current.GetRequiredService<IAccountService>();
            InventoryItem buildingItem = inventoryResponse.GetInventoryItem(at.PlayerId.Value, buildingBag.Name, (int)slot);
            BuildingConstruction(buildingItem, buildingBag, instantCost, nextLevel, inventoryResponse);
        }
        catch(Exception ex)
        {
            LogAnalyticsError("BuildingConstructionCreate", ex);
        }
    }
    /// <summary>
    /// Builds and sends one BuildingConstructionStart event for both new and upgraded buildings.
    /// Static building data gives the cost list and upgrade time for nextLevel; the item's
    /// in_progress record in the response gives the start, finish and builder. instantCost is gold
    /// spent to rush and is passed to FindCosts as paidGold, so it lands in paid_curr_paidgold when
    /// positive.
    /// </summary>
    private static void BuildingConstruction(InventoryItem buildingItem, DataID buildingBag, long instantCost, int nextLevel, InventoryResponse inventoryResponse)
    {
        try
        {
            DataIDService didService = ServiceProvider.Current.GetRequiredService<DataIDService>();
            BuildingModel buildingModel = ServiceProvider.Current.GetRequiredService<BuildingModel>();
            DataID buildingDID = didService.GetDataIDByID(buildingItem.item_def);
            BuildingConstructionStart bcuEvent = new BuildingConstructionStart();
            bcuEvent.building_iid = buildingItem.id.ToString();
            bcuEvent.building_defname = buildingDID.Name;
            bcuEvent.building_level = nextLevel;
            bcuEvent.building_slot = buildingItem.slot;
            bcuEvent.bag_type = buildingBag.Name;
            // The count comes from the building model at call time, so whether it includes this
            // building depends on whether the model has already taken the response.
            bcuEvent.building_type_count = buildingModel.GetBuildingCount(buildingDID);

            // Holds the construction-speed value plus, through AddBoosts' recursion, the value of
            // every property that drives it.
            bcuEvent.building_boosts = new Dictionary<string, float>();
            AddBoosts(ReservedDataID.Driven_ConstructionSpeed, bcuEvent.building_boosts);

            // Without an in_progress record the start, finish and builder fields keep their
            // defaults, and the event is still sent.
            if (buildingItem.in_progress != null)
            {
                bcuEvent.building_start_time = ConvertToMillisSinceEpoch(buildingItem.in_progress.start_time);
                bcuEvent.building_finish_time = ConvertToMillisSinceEpoch(buildingItem.in_progress.finish_time);

                // The builder is the item named by producer_id in the same response; when it is
                // absent from the response the builder fields stay unset.
                InventoryItem builderItem = inventoryResponse.GetInventoryItem(buildingItem.in_progress.producer_id);
                if (builderItem != null)
                {
                    bcuEvent.builder_iid = builderItem.id.ToString();
                    bcuEvent.builder_defname = didService.GetDataIDByID(builderItem.item_def).Name;
                }
            }
            // Costs and rush time come from the static table for nextLevel, not from what the
            // server charged, so they reflect the listed price of that level.
            BuildingTable buildingTable = StaticDataProvider.Get<BuildingTable>();
            Building buildingData = buildingTable.Get(buildingDID);
            // FindCosts multiplies each cost by this count, so 1 reports a single construction's
            // cost.
            int count = 1;// multiple was never supported in this analytic
            FindCosts(bcuEvent, buildingData.GetUpgradeCostsForLevel(nextLevel), count, instantCost);
            // Any positive instantCost counts as a rush, and seconds_rushed is then the full
            // static build time for nextLevel, not the time left on a running timer.
            if (instantCost > 0)
            {
                // May not be exactly the number of seconds rushed but should be close.
                bcuEvent.seconds_rushed = buildingData.GetTimeToUpgradeForLevel(nextLevel);
            }
            SendEvent(bcuEvent);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("BuildingConstruction", ex);
        }
    }

    /// <summary>
    /// Records the current value of drivenDID under its name, then looks up its calculation and
    /// repeats this for each driver property, depth first. A property reached twice simply
    /// overwrites its entry with the same value, so shared drivers appear once. The recursion stops
    /// only at properties that have no calculation, so it relies on the driver graph having no
    /// cycle. Example: a speed property driven by two research properties yields three entries in
    /// the map.
    /// </summary>
    private static void AddBoosts(DataID drivenDID, Dictionary<string, float> boosts)
    {
        boosts[drivenDID.Name] = (float)PropertyModel.Current.GetValueForProperty(drivenDID);

        var table = StaticDataProvider.Get<CalculationTable>();
        var calc = table.GetCalculationByDID(drivenDID);
        if (calc == null)
        {
            return;
        }

        var drivers = calc.DriverProperties;
        for (var i = 0; i < drivers.Count; i++)
        {
            AddBoosts(drivers[i], boosts);
        }
    }

    /// <summary>
    /// Replaces cost_item and paid_item with fresh maps, then for each cost multiplies its quantity
    /// by count and splits the total into what it costs and what the player can pay from holdings.
    /// Wood, food, iron and stone add to their currency fields with +=, so those fields start from
    /// whatever the event already holds. Gold only adds to cost_curr_gold; paidGold, the gold spent
    /// to cover the rest, is added to paid_curr_paidgold. Any exception is logged and leaves the
    /// sums made up to that point on the event.
    /// </summary>
    private static void FindCosts(IAnalyticCost analyticEvent, List<ItemQuantity> costs, int count, long paidGold = 0)
    {
        try
        {
            analyticEvent.cost_item = new Dictionary<string, int>();
            analyticEvent.paid_item = new Dictionary<string, int>();

            // Get Static Data for Item DID
            ItemTable itemData = StaticDataProvider.Get<ItemTable>();

            CurrencyModel currencyModel = ServiceProvider.Current.GetRequiredService<CurrencyModel>();
            ItemModel itemModel = ServiceProvider.Current.GetRequiredService<ItemModel>();

            foreach (ItemQuantity cost in costs)
            {
                // The product is taken in long; the later (int) casts narrow it without a range
                // check.
                long totalCost = cost.Quantity * count;
                long ownedAmount = 0;

                Item item = itemData.Get(cost.Item);
                // Items whose default bag is the wallet are currencies counted by CurrencyModel;
                // every other item is looked up in ItemModel, and an item with no entry counts as
                // zero owned.
                if (ReservedDataID.WalletBag.Equals(item.DefaultBag))
                {
                    ownedAmount = currencyModel.GetQuantity(cost.Item);
                }
                else
                {
                    ItemModelEntry entry;
                    if (itemModel.TryGetItemEntry(cost.Item, out entry) && entry != null)
                    {
                        ownedAmount = entry.Quantity;
                    }
                }

                // Example: a cost of 500 wood with count 4 gives totalCost 2000; with 1200 wood
                // owned paidAmount is 1200, and with 3000 owned it is 2000.
                long paidAmount = Math.Min(totalCost, ownedAmount);

                if (cost.Item.Equals(ReservedDataID.CurrencyWood))
                {
                    analyticEvent.cost_curr_wood += (int) totalCost;
                    analyticEvent.paid_curr_wood += (int)paidAmount;
                }
                else if (cost.Item.Equals(ReservedDataID.CurrencyFood))
                {
                    analyticEvent.cost_curr_food += (int) totalCost;
                    analyticEvent.paid_curr_food += (int)paidAmount;
                }
                else if (cost.Item.Equals(ReservedDataID.CurrencyIron))
                {
                    analyticEvent.cost_curr_iron += (int) totalCost;
                    analyticEvent.paid_curr_iron += (int)paidAmount;
                }
                else if (cost.Item.Equals(ReservedDataID.CurrencyStone))
                {
                    analyticEvent.cost_curr_stone += (int) totalCost;
                    analyticEvent.paid_curr_stone += (int)paidAmount;
                }
                else if (cost.Item.Equals(ReservedDataID.CurrencyGold)) // Free Gold is NOT Gold
                {
                    // Gold cost is recorded without deriving a paid amount from holdings; the gold
                    // actually spent can only arrive through paidGold.
                    analyticEvent.cost_curr_gold += (int) totalCost;
                }
                else
                {
                    // Dictionary.Add throws when the same item appears twice in costs; the catch
                    // then logs, and the event keeps only the sums made before that cost.
                    analyticEvent.cost_item.Add(cost.Item.Name, (int) totalCost);
                    analyticEvent.paid_item.Add(cost.Item.Name, (int)paidAmount);
                }
            }

            // Only a positive paidGold is added; zero or a negative value leaves
            // paid_curr_paidgold as it was.
            if (paidGold > 0)
            {
                analyticEvent.paid_curr_paidgold += (int)paidGold;
            }
        }
        catch (Exception ex)
        {
            LogAnalyticsError("FindCosts", ex);
        }
    }

    /// <summary>
    /// We know this is being called immediately after an upgrade and we are using the wallet bag in the response
    /// to determine exactly what was harvested
    /// </summary>
    public static void Harvest(BuildingModelEntry building, InventoryResponse inventoryResponse)
    {
        // The building fields come from the model entry passed in; the harvested amounts come from
        // comparing the response's wallet with the cached currency quantities.
        try
        {
            CurrencyHarvest harvestEvent = new CurrencyHarvest();
            harvestEvent.building_iid = building.IID.ToString();
            harvestEvent.building_level = building.Level;
            harvestEvent.building_def = building.BuildingDID.Name;
            harvestEvent.building_slot = (int)building.Slot;

            IAccountService at = ServiceProvider.Current.GetRequiredService<IAccountService>();
            // Only the wallet bag in this response is read. A null bag means the response carried
            // no currency change, and then no event is sent at all.
            List<InventoryItem> bag = inventoryResponse.GetBag(at.PlayerId.Value, "wallet");
            if (bag == null)
            {
                // We may not have harvested, so do not analyze wallet.
                return;
            }
            var currencyModel = ServiceProvider.Current.GetRequiredService<CurrencyModel>();
            // Each currency in the response's wallet is matched to its cached entry; an
            // unrecognised currency is logged as an error, its amount is dropped, and the event is
            // still sent with the other amounts.
            for (int i = 0; i < bag.Count; i++)
            {
                InventoryItem item = bag[i];
                // The harvested amount is the new wallet quantity minus the cached quantity, so
                // this must run before the currency model takes this response's values: 1500 in
                // the response against 1200 cached gives 300. Convert.ToInt32 throws on values
                // outside int range instead of wrapping, which the catch turns into a logged
                // failure with no event.
                DataID did = DataIDService.Current.GetDataIDByID(item.item_def);
                // Determine entry from DID
                CurrencyModelEntry entry = currencyModel.GetOrCreateCurrencyEntry(did);
                // Can be floating point but round up/down.
                int amount = Convert.ToInt32(item.quantity - entry.quantity);
                // Pick the correct type and assign to it.
                if(did.Equals(ReservedDataID.CurrencyWood))
                    harvestEvent.harvested_wood = amount;
                else if(did.Equals(ReservedDataID.CurrencyFood))
                    harvestEvent.harvested_food = amount;
                else if(did.Equals(ReservedDataID.CurrencyIron))
                    harvestEvent.harvested_iron = amount;
                else if(did.Equals(ReservedDataID.CurrencyStone))
                    harvestEvent.harvested_stone = amount;
                else if(did.Equals(ReservedDataID.CurrencyGold))
                    harvestEvent.harvested_gold = amount;
                else
                    Log.Error("Unknown currency for analytics! Currency DID [{0}]", did.ToString());
            }

            SendEvent(harvestEvent);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("Harvest", ex);
        }
    }

    public static void UseStamina(UseItemArgs useItemArgs, StaminaModel staminaModel)
    {
        try
        {
            // Reports a stamina item use. The denomination is the item's static Stamina value, and
            // the current and max stamina are read from the passed model when this runs, so
            // whether they reflect the item's effect depends on when the caller invokes it.
            UseItemStaminaEvent usieEvent = new UseItemStaminaEvent();

            Item itemData = StaticDataProvider.Get<ItemTable>().Get(useItemArgs.Item);

            usieEvent.item_defname = useItemArgs.Item.Name;
            usieEvent.count_of_item = useItemArgs.Quantity;
            usieEvent.item_denomination = itemData.Stamina;
            usieEvent.current_stamina = staminaModel.Stamina;
            usieEvent.max_stamina = staminaModel.MaxStamina;

            SendEvent(usieEvent);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("UseStamina", ex);
        }
    }

    public static void UseBoost(UseItemArgs useItemArgs, Item itemData, int getAndUseGoldCost)
    {
        try
        {
            UseItemBoostEvent uibEvent = new UseItemBoostEvent();

            uibEvent.item_defname = useItemArgs.Item.Name;
            uibEvent.count_of_item = useItemArgs.Quantity;

            uibEvent.boosts_granted = new Dictionary<string, long>();
            // boosts_granted holds a single entry: the granted boost's name mapped to its static
            // BoostDuration, cast to long.
            uibEvent.boosts_granted.Add(itemData.BoostGranted.Name, (long) (itemData.BoostDuration));

            // The end time is read from the BoostModel entry of the granted boost type as it
            // stands at call time, so this must run after the model holds the updated boost for
            // boostendts to include this use.
            BoostModel booster = ServiceProvider.Current.GetRequiredService<BoostModel>();
            BoostModelEntry boost = null;
            booster.TryGetItemOfType(itemData.BoostGranted, out boost);
            uibEvent.boostendts = ConvertToMillisSinceEpoch(boost.EndTime);
            // The get-and-use gold cost is reported as paid gold; free gold is always reported as
            // 0.
            uibEvent.buy_and_use_paidgold = getAndUseGoldCost;
            uibEvent.buy_and_use_freegold = 0;

            SendEvent(uibEvent);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("UseBoost", ex);
        }
    }

    public static void FinalizeTroopTrapTrainingEvent(TroopTrapTrainingStart trainingStartEvent, InventoryResponse invResponse)
    {
        // Follows a chain through the response: the training building's producing_id names the
        // training item, and that item's in_progress holds the times. Each missing link is logged
        // with the whole event and response, yet the event is still sent with whatever fields were
        // filled before the gap.
        try
        {
            InventoryItem buildingItem = invResponse.GetInventoryItem(trainingStartEvent.building_iid);

            // This really should not happen but in case it does, log an error
            if ( buildingItem != null )
            {
                // training_set_iid is written before the training item is checked, so it is
                // present even when that item is missing from the response.
                trainingStartEvent.training_set_iid = buildingItem.producing_id;
                InventoryItem trainingItem = invResponse.GetInventoryItem(trainingStartEvent.training_set_iid);
                if ( trainingItem != null )
                {
                    if ( trainingItem.in_progress != null )
                    {
                        trainingStartEvent.trained_start_time = ConvertToMillisSinceEpoch(trainingItem.in_progress.start_time);
                        trainingStartEvent.trained_finish_time = ConvertToMillisSinceEpoch(trainingItem.in_progress.finish_time);
                    }
                    else
                    {
                        Log.Error("TroopTrapTrainingStart: training building has no in_progress\nEvent:\n{0}\nInvResponse:\n{1}", trainingStartEvent, invResponse);
                    }
                }
                else
                {
                    Log.Error("TroopTrapTrainingStart: inventory response is missing training set\nEvent:\n{0}\nInvResponse:\n{1}", trainingStartEvent, invResponse);
                }
            }
            else
            {
                Log.Error("TroopTrapTrainingStart: inventory response is missing training building\nEvent:\n{0}\nInvResponse:\n{1}", trainingStartEvent, invResponse);
            }

            SendEvent(trainingStartEvent);
        }
        catch(Exception ex)
        {
            LogAnalyticsError("FinalizeTroopTrapTrainingEvent", ex);
        }
    }

    public static void FinalizeInstantTroopTrapTrainingEvent(TroopTrapTrainingStart trainingStartEvent, int secondsRushed)
    {
        try
        {
            // An instant training leaves no timer in the response, so only the rushed time is
            // added to the prepared event before sending.
            trainingStartEvent.seconds_rushed = secondsRushed;
            
            SendEvent(trainingStartEvent);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("FinalizeInstantTroopTrapTrainingEvent", ex);
        }
    }

    public static CraftGearStart PrepareCraftGearEvent(Recipe recipe, ForgeRecipeEntry forgeRecipe, long buildingID, ForgeCraftingEquipmentSlot slot, Dictionary<string, long> materialQual, Dictionary<string, long> materialsQuantity, long steelCostPaid, int goldCostPaid)
    {
        try
        {
            // The slot's current equipment, when present, is the base item; with an empty slot the
            // base id and quality are 0 and the name is empty. base_equipment_defname holds the
            // localized display name, not a static def name.
            CraftGearStart craftingStartEvent = new CraftGearStart
            {
                recipe_defname = forgeRecipe.ItemData.Name,
                equipment_slot = forgeRecipe.ItemData.EquipmentSlot.Name,
                equipment_lord_level = (long?) forgeRecipe.ItemData.RequiredLordLevel,
                forge_building_iid = buildingID,
                base_equipment_iid = (slot.EquipmentEntry == null) ? 0 : slot.EquipmentEntry.ID,
                base_equipment_defname = (slot.EquipmentEntry == null) ? string.Empty : slot.EquipmentEntry.LocalizedName,
                base_equipment_quality = (slot.EquipmentEntry == null) ? 0 : slot.EquipmentEntry.Level,
                cost_curr_steel = forgeRecipe.RecipeData.SteelCost,
                cost_curr_steel_paid = steelCostPaid,
                cost_material_quality = materialQual,
                cost_material_count = materialsQuantity,
                paid_curr_paidgold = goldCostPaid
            };

            // This was left over from crafting. Light this up if needed
            craftingStartEvent.crafting_boosts = new Dictionary<string, float>();

            // Both boost chains write into the same map, so a driver shared by forging speed and
            // steel cost appears once.
            AddBoosts(ReservedDataID.Driven_ForgingSpeed, craftingStartEvent.crafting_boosts);
            AddBoosts(ReservedDataID.Driven_ForgingSteelCost, craftingStartEvent.crafting_boosts);
            
            // The recipe's materials are costed once. No paidGold is passed, so the
            // paid_curr_paidgold set in the initializer above is kept as given.
            FindCosts(craftingStartEvent, forgeRecipe.RecipeData.Materials, 1);

            // A null return marks a failure; passing it to FinalizeCraftGearEvent makes that call
            // throw inside its own try and log instead of sending.
            return craftingStartEvent;
        }
        catch(Exception ex)
        {
            LogAnalyticsError("PrepareCraftGearEvent", ex);
            return null;
        }
    }

    public static void FinalizeCraftGearEvent(CraftGearStart craftingStartEvent, InventoryResponse invResponse, long craftingIID)
    {
        try
        {
            // The crafting item is expected to carry in_progress; if it does not, the dereference
            // throws into the catch and no event is sent. A missing crafting item is logged, but
            // the event is sent without times.
            InventoryItem craftingItem = invResponse.GetInventoryItem(craftingIID);

            if ( craftingItem != null )
            {
                craftingStartEvent.crafting_iid = craftingIID;
                craftingStartEvent.crafting_start_time = ConvertToMillisSinceEpoch(craftingItem.in_progress.start_time);
                craftingStartEvent.crafting_finish_time = ConvertToMillisSinceEpoch(craftingItem.in_progress.finish_time);

                // This will be set to a value if the user has rushed the crafting
                // we should rush before adding this to a queue-able state since
                // this event relies on knowing the start and end time
                craftingStartEvent.seconds_rushed = 0;
            }
            else
            {
                Log.Error("CraftGearStart: inventory response is missing crafting item\nEvent:\n{0}\nInvResponse:\n{1}", craftingStartEvent, invResponse);
            }
            
            SendEvent(craftingStartEvent);
        }
        catch(Exception ex)
        {
            LogAnalyticsError("FinalizeCraftGearEvent", ex);
        }
    }

    public static void FinalizeInstantCraftGearEvent(CraftGearStart craftingStartEvent, int millisecondsRushed)
    {
        try
        {
            // For an instant craft only the rushed value is added to the prepared event before it
            // is sent.
            craftingStartEvent.seconds_rushed = millisecondsRushed;

            SendEvent(craftingStartEvent);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("FinalizeInstantCraftGearEvent", ex);
        }
    }

    public static ResearchStart PrepareResearchEvent(ResearchModelEntry researchModelEntry, List<ItemRequirementEntry> resourceCosts, NotifyList<ItemRequirementEntry> itemCosts)
    {
        try
        {
            // Resource and item requirements are merged into one ItemQuantity list so FindCosts
            // can split them into currency fields and item maps in a single pass.
            List<ItemQuantity> costs = new List<ItemQuantity>();

            for (int i = 0; i < resourceCosts.Count; ++i)
            {
                costs.Add(resourceCosts[i].ItemReq);
            }

            for (int i = 0; i < itemCosts.Count; ++i)
            {
                costs.Add(itemCosts[i].ItemReq);
            }

            // research_rank is the current level and research_new_value the next level written as
            // text.
            ResearchStart researchStartEvent = new ResearchStart
            {
                research_defname = researchModelEntry.DataID.Name,
                research_rank = researchModelEntry.Level,
                research_category = researchModelEntry.TechStaticData.Category.Name,
                research_new_value = researchModelEntry.NextLevel.ToString(),
                research_boosts = new Dictionary<string, float>()
            };

            AddBoosts(ReservedDataID.Driven_ResearchSpeed, researchStartEvent.research_boosts);
            
            // Costs are counted once; gold is added later by FinalizeResearchEvent, which
            // overwrites paid_curr_paidgold with the gold cost.
            FindCosts(researchStartEvent, costs, 1);

            return researchStartEvent;
        }
        catch(Exception ex)
        {
            LogAnalyticsError("PrepareResearchEvent", ex);
            return null;
        }
    }

    public static void FinalizeResearchEvent(ResearchStart researchStartEvent, InventoryResponse invResponse, long goldCost, long researchIID, double researchTime)
    {
        try
        {
            // With a non-zero researchIID the item is looked up directly. With 0, only the first
            // item of the player's research bag is checked and accepted if its def name matches
            // the prepared event; an empty or null bag throws there, and the catch then logs with
            // no event sent.
            InventoryItem researchItem = null;
            if ( researchIID != 0 )
            {
                researchItem = invResponse.GetInventoryItem(researchIID);
            }
            else
            {
                InventoryItem item = invResponse.GetBag(PlayerModel.Current.MyPlayer.PlayerId, "research")[0];
                if (DataID.GetOrCreate(item.item_def).Name == researchStartEvent.research_defname)
                {
                    researchItem = item;
                }
            }

            if (researchItem != null)
            {
                researchStartEvent.research_iid = researchIID;

                // A research item with a timer reports its start and finish; one without a timer
                // reports researchTime truncated to whole seconds as seconds_rushed, e.g. 125.9
                // becomes 125.
                if ( researchItem.in_progress != null )
                {
                    researchStartEvent.research_start_time = ConvertToMillisSinceEpoch(researchItem.in_progress.start_time);
                    researchStartEvent.research_finish_time = ConvertToMillisSinceEpoch(researchItem.in_progress.finish_time);
                }
                else
                {
                    researchStartEvent.seconds_rushed = (long)researchTime;
                }
            }
            else
            {
                Log.Error("ResearchStart: inventory response is missing research item\nEvent:\n{0}\nInvResponse:\n{1}", researchStartEvent, invResponse);
            }

            // The gold cost replaces any earlier paid_curr_paidgold and is written even when the
            // research item was not found; the (int) cast narrows it without a range check.
            researchStartEvent.paid_curr_paidgold = (int)goldCost;
            SendEvent(researchStartEvent);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("FinalizeResearchEvent", ex);
        }
    }

    /// <summary>
    /// Gets the next dedupe index to use for analytic event, and increments it in preparation for the next one
    /// </summary>
    public static int RetrieveAndIncrementDedupeIndex()
    {
        // Calls from launch return 0, -1, 1, -2, 2, -3, 3 and so on up to 32767, then -32768, then
        // 0 again: the stored value is negated, and when the negated value is not positive it is
        // moved one further below zero. Each of the 65536 short values is issued once per cycle.
        // The returned short is widened to int.
        int retVal;
        lock(DedupeIncrementLockObj)
        {
            // Save current index
            retVal = currentDedupeCount;
            
            // -32768 is tested first because it has no positive counterpart in a short; it is the
            // last value of the cycle, after which the index starts again at zero.
            if (currentDedupeCount == FinalDedupeCountValueInSequence)
            {
                // This is the last available dedupe, so reset it to the start
                currentDedupeCount = StartingDedupeCountValue;
            }
            else
            {
                // Simple flipping the sign on the current number will produce a dedupe count
                // that cycles nicely through [0 -1 1 -2 2 -3 3 ... 32767 -32768]
                currentDedupeCount = (short) (currentDedupeCount * -1);

                // Negative numbers that were originally positive need their magnitude incremented to get to the proper, next sequence
                // (Currently converts {-1,-2,-3} to {-2,-3,-4}) as the negative versions {-1,-2,-3} have already been issued
                if (currentDedupeCount <= StartingDedupeCountValue)
                {
                    currentDedupeCount -= 1;
                }
            }
        }

        // Return original counter value, as it has already been incremented for the next event
        return retVal;
    }

    public static TroopHealingStart PrepareTroopHealEvent(List<WoundedTroopEntry> healedList, List<ItemQuantity> costs, int goldCost = 0)
    {
        try
        {
            // Splits each wounded entry into the part being healed (Current) and what stays
            // wounded (Total minus Current), keyed by troop def name, and records the tier of each
            // healed troop.
            Dictionary<string, int> healingTroops = new Dictionary<string, int>();
            Dictionary<string, int> healingLevels = new Dictionary<string, int>();
            Dictionary<string, int> remainingWounded = new Dictionary<string, int>();
            int healingCount = 0;
            int totalWounded = 0;
            for (int i = 0; i < healedList.Count; i++)
            {
                WoundedTroopEntry healed = healedList[i];
                string healedDef = healed.TroopStaticData.DID.Name;
                totalWounded += healed.Total;
                // An entry with nothing selected adds to total_wounded but appears in neither
                // healing map. Example: Total 40 and Current 15 gives 15 healing and 25 remaining
                // for that troop.
                if (healed.Current > 0)
                {
                    healingCount += healed.Current;
                    // Add throws if two entries share a troop def name; the catch then logs and
                    // the method returns null.
                    healingTroops.Add(healedDef, healed.Current);
                    healingLevels.Add(healedDef, healed.TroopStaticData.Tier);
                }
                if (healed.Total > healed.Current)
                {
                    remainingWounded.Add(healedDef, healed.Total - healed.Current);
                }
            }

            PropertyModel properties = ServiceProvider.Current.GetRequiredService<PropertyModel>();
            // hospital_capacity is the driven wounded capacity; buff_max_hospital_capacity is that
            // capacity minus the city base property, e.g. 12000 driven and 10000 base give 2000.
            double hospitalCapacity = properties.GetValueForProperty(ReservedDataID.Driven_WoundedCapacity);
            double hospitalCapacityCity = hospitalCapacity - properties.GetValueForProperty(ReservedDataID.Property_WoundedCapacity_City);

            TroopHealingStart healEvent = new TroopHealingStart
            {
                healing_troops = healingTroops,
                healing_level = healingLevels,
                healing_count = healingCount,
                total_wounded = totalWounded,
                remaining_wounded = remainingWounded,
                hospital_capacity = (int) hospitalCapacity,
                buff_healing_time = (float)properties.GetValueForProperty(ReservedDataID.Driven_HealTime),
                buff_healing_cost = (float)properties.GetValueForProperty(ReservedDataID.Driven_HealCost),
                buff_max_hospital_capacity = (float)hospitalCapacityCity,
                paid_curr_paidgold = goldCost
            };

            // No paidGold is passed, so the goldCost set in the initializer remains the
            // paid_curr_paidgold value.
            FindCosts(healEvent, costs, 1);

            return healEvent;
        }
        catch (Exception ex)
        {
            LogAnalyticsError("PrepareTroopHealEvent", ex);
            return null;
        }
    }

    public static void FinalizeTroopHealEvent(TroopHealingStart healEvent, HealingResponse healingResponse)
    {
        try
        {
            // The transaction id is stored on the HealingService before the event fields are
            // filled, so it is kept even if a later line throws; the event's times come straight
            // from the healing response.
            var healingService = ServiceProvider.Current.GetRequiredService<HealingService>();
            healingService.healingTransactionId = healingResponse.HealingTransactionID.ToString();
            healEvent.healing_set_guid = healingResponse.HealingTransactionID.ToString();
            healEvent.healing_start_time = ConvertToMillisSinceEpoch(healingResponse.StartTime);
            healEvent.healing_finish_time = ConvertToMillisSinceEpoch(healingResponse.FinishTime);

            SendEvent(healEvent);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("FinalizeTroopHealEvent", ex);
        }
    }

    public static void FinalizeInstantTroopHealEvent(TroopHealingStart healEvent, int secondsRushed)
    {
        try
        {
            // An instant heal adds only the rushed seconds to the prepared event before sending.
            healEvent.seconds_rushed = secondsRushed;

            SendEvent(healEvent);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("FinalizeInstantTroopHealEvent", ex);
        }
    }

    public static void ItemUsedReward(long itemID, DataID item, long count, ItemRewardResponse rewardResponse)
    {
        try
        {
            // The event records the panel type on top of the panel view stack when the item is
            // used.
            UseItem useItem = new UseItem(itemID, item.Name, count, ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.CurrentPanelType.ToString());

            Guid myPlayerID = ServiceProvider.Current.GetRequiredService<PlayerModel>().MyPlayer.PlayerId;

            // Only the items the fulfill result grants to the current player are read; each is
            // keyed by its static item name in lower case. A second reward of the same item makes
            // Add throw, and the event is then not sent.
            List<ServiceClients.Shared.Item> rewards = rewardResponse.FulfillResult.GetItems(myPlayerID);

            ItemTable itemtable = StaticDataProvider.Get<ItemTable>();

            Dictionary<string, long> currencygained = new Dictionary<string, long>();

            foreach (ServiceClients.Shared.Item reward in rewards)
            {
                Item itemdata = itemtable.Get(reward.Def);
                currencygained.Add(itemdata.Name.ToLower(), reward.Quantity);
            }

            useItem.currency_items_gained = currencygained;

            SendEvent(useItem);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("ItemUsedReward", ex);
        }
    }

    public static void ItemUsedBox(long itemID, DataID item, long count, InventoryResponse inventoryResponse)
    {
        try
        {
            // The gain is computed from static data instead of the response: count times the
            // item's ItemGained quantity, so using 5 boxes that each give 1000 reports 5000 under
            // the gained item's lower-cased name. Items without ItemGained report no gain.
            // currency_items_gained must already exist after construction, as nothing here creates
            // it.
            UseItem useItem = new UseItem(itemID, item.Name, count, ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.CurrentPanelType.ToString());

            ItemTable itemtable = StaticDataProvider.Get<ItemTable>();
            Item itemdata = itemtable.Get(item);

            if (itemdata.ItemGained != null)
            {
                long currencyqty = count * itemdata.ItemGained.Quantity;
                useItem.currency_items_gained.Add(itemdata.ItemGained.Item.Name.ToLower(), currencyqty);
            }

            SendEvent(useItem);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("ItemUsedBox", ex);
        }
    }

    /// <summary>
    /// gross_local is 1 by default because we are not calling it with the correct information (currency name instead of amount)
    /// and the sheet assumes it is 1 by default
    /// </summary>
    public static void GoldPurchase(GoldStoreItem item, DateTime timeOpened)
    {
        try
        {
            // gold_amount adds the base and bonus amounts; held_gold is the cached gold quantity
            // cast to int. time_on_screen is whole seconds between timeOpened and the
            // DateTimeService clock, so timeOpened must be a UTC time; 42.7 seconds gives 42.
            GoldClick goldClick = new GoldClick
            {
                sku_type = item.Name,
                gold_amount = item.ValueBase + item.ValueBonus,
                held_gold = (int)ServiceProvider.Current.GetRequiredService<CurrencyModel>().GetOrCreateCurrencyEntry(ReservedDataID.CurrencyGold).quantity,
                gross_local = 1.0f, //This field is not in the spec, so we are just passing the default value from the spec
                currency_locale = "en_US@currency = USD",
                time_on_screen = (int) (DateTimeService.Current.UtcNow - timeOpened).TotalSeconds, //this field is not in the spec, so we are passign default value from the spec
                sku_order = "ascending"
            };

            SendEvent(goldClick);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("GoldPurchase", ex);
        }
    }

    public static GameClient.TroopTrapDismiss PrepareTroopTrapDismissEvent(ICombatUnit troop, int quantityTotal, int quantityDismissed, bool isWounded)
    {
        try
        {
            // A wounded unit is reported as wounded, a healthy trap as traps, and any other unit
            // as healthy. Argument.IsFalse guards that a wounded unit is never a trap.
            DismissedType dismissType;
            if (isWounded)
            {
                Argument.IsFalse(troop.CombatClass == CombatClass.Trap, "troop", "Unexpectedly dismissed a wounded trap");
                dismissType = DismissedType.wounded;
            }
            else if (troop.CombatClass == CombatClass.Trap)
            {
                dismissType = DismissedType.traps;
            }
            else
            {
                dismissType = DismissedType.healthy;
            }

            // total_held is the quantity the player held, passed by the caller alongside the
            // number dismissed.
            GameClient.TroopTrapDismiss dismissEvent = new GameClient.TroopTrapDismiss()
            {
                dismissed_defname = troop.DID.Name,
                dismissed_count = quantityDismissed,
                dismissed_type = dismissType,
                total_held = quantityTotal
            };

            return dismissEvent;
        }
        catch (Exception ex)
        {
            LogAnalyticsError("PrepareTroopTrapDismissEvent", ex);
            return null;
        }
    }

    public static void FinalizeTroopTrapDismissEvent(GameClient.TroopTrapDismiss dismissEvent)
    {
        try
        {
            SendEvent(dismissEvent);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("FinalizeTroopTrapDismissEvent", ex);
        }
    }

    public static void MaterialSynthesis(MaterialModelEntry material)
    {
        try
        {
            // material_rarity is the model level plus one, so a level-0 material reports rarity 1.
            SynthesizeMaterial synthEvent = new SynthesizeMaterial
            {
                material_name = material.MaterialDID.Name,
                material_rarity = material.Level + 1
            };

            SendEvent(synthEvent);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("MaterialSynthesis", ex);
        }
    }

    public static void Wish(ShrineWishPanelEntry wishEntry, int multiplier)
    {
        try
        {
            // wish_amount is the per-wish amount times the multiplier, e.g. 5000 times 3 gives
            // 15000. Blessings are read from a fixed item def name, and the free-wish and gold
            // counts are those held at call time.
            ShrineWished wish = new ShrineWished()
            {
                wish_currency = wishEntry.CurrencyEntry.CurrencyDID.Name,
                wish_multiplier = multiplier,
                wish_amount = (int) (wishEntry.Amount * multiplier),
                daily_free_wishes = -1, // -1 used as a default value according to the analytics spec
                other_free_wishes = (int)ServiceProvider.Current.GetRequiredService<CurrencyModel>().GetOrCreateCurrencyEntry(ReservedDataID.CurrencyShrine).quantity, //this was naming other_free, but it actually means the quantity of TROOP blessings the player has... the spec needs to change
                remaining_free_wishes = ServiceProvider.Current.GetRequiredService<ShrineWishModel>().DailyFree,
                held_blessings = (int) ServiceProvider.Current.GetRequiredService<ItemModel>().GetOrCreateItemEntry(DataID.GetOrCreate("item_Resource_Shrine_1")).quantity,
                held_gold = (int) ServiceProvider.Current.GetRequiredService<CurrencyModel>().GetOrCreateCurrencyEntry(ReservedDataID.CurrencyGold).quantity,
                gold_paid = (int) wishEntry.Cost
            };

            SendEvent(wish);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("Wish", ex);
        }
    }

    public static void Rename(string newName, bool token)
    {
        try
        {
            // The old name is read from the player model, so this must run before the model takes
            // the new name.
            PlayerRenamed rename = new PlayerRenamed()
            {
                old_playername = ServiceProvider.Current.GetRequiredService<PlayerModel>().MyPlayer.name,
                new_playername = newName
            };

            // A token rename costs one token; a gold rename reports the price from the
            // Rename_Price_Gold game constant rather than an amount taken from a server response.
            if (token)
            {
                rename.price_currency = "RenameToken";
                rename.price_paid = 1;
            }
            else
            {
                GameConstant gc = StaticDataProvider.Get<GameConstantTable>().Get(DataID.GetOrCreate("Rename_Price_Gold"));

                rename.price_currency = ReservedDataID.CurrencyGold.Name;
                rename.price_paid = (int)gc.Value;
            }

            SendEvent(rename);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("Rename", ex);
        }
    }

    public static void MapTeleport(ItemTeleportResponse response, bool isAdvancedTeleport = false)
    {
        try
        {
            // The response's inventory result shows how the teleport was paid: an item-bag entry
            // means an owned teleport item was used, a wallet entry means one was bought and used
            // with gold. The destination always comes from the teleport result and the map id from
            // the player model.
            MapTeleport mapTeleportEvt = new MapTeleport();
            PlayerModel pModel = ServiceProvider.Current.GetRequiredService<PlayerModel>();
            Guid myPlayerId = pModel.MyPlayer.PlayerId;

            IList<InventoryItem> bag = response.InventoryResult.GetBag(myPlayerId, "item");
            IList<InventoryItem> walletBag = response.InventoryResult.GetBag(myPlayerId, "wallet");

            // Both bags present is logged as an error, but both branches below still run, and the
            // wallet branch's values win because it runs second.
            if (bag != null && walletBag != null)
            {
                Log.Error("Invalid inventory response for teleport: contained both a wallet entry and an item entry. Should contain one or the other.");
            }

            if (bag != null && bag.Count > 0)
            {
                mapTeleportEvt.buy_and_use = false;
                mapTeleportEvt.teleport_defname = DataIDService.Current.GetDataIDByID(bag[0].item_def).Name;
            }

            if (walletBag != null && walletBag.Count > 0)
            {
                // The gold paid is the cached gold before the sale minus the wallet quantity in
                // the response, so this must run before the currency model takes the response: 800
                // cached and 300 returned gives 500.
                long goldBeforeSale = ServiceProvider.Current.GetRequiredService<CurrencyModel>().GetOrCreateCurrencyEntry(ReservedDataID.CurrencyGold).quantity;
                long goldDifference = goldBeforeSale - walletBag[0].quantity;

                mapTeleportEvt.buy_and_use = true;
                mapTeleportEvt.paid_curr_paidgold = goldDifference;
                mapTeleportEvt.paid_curr_freegold = null; // Free gold is not used at the moment, but the sheet knows to accept null
                StoreItemEntry storeItemEntry;
                // The catalog entry for the chosen teleport type supplies the reported def name
                // and listed gold cost, replacing any item-bag def name set above.
                if (isAdvancedTeleport)
                {
                    storeItemEntry = StaticDataProvider.Get<StoreItemTable>().Get(ReservedDataID.AdvancedTeleportCatalogEntry);
                }
                else
                {
                    storeItemEntry = StaticDataProvider.Get<StoreItemTable>().Get(ReservedDataID.RandomTeleportCatalogEntry);
                }

                mapTeleportEvt.teleport_defname = storeItemEntry.Item.Name;
                mapTeleportEvt.static_curr_gold = storeItemEntry.GoldCost;
            }

            mapTeleportEvt.destination_x = response.TeleportResult.Location.X;
            mapTeleportEvt.destination_y = response.TeleportResult.Location.Y;
            mapTeleportEvt.destination_mapid = pModel.MapId;

            SendEvent(mapTeleportEvt);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("MapTeleport", ex);
        }
    }

    public static void MarchStart(CreateMarchResponse createMarchResponse, IMapObject node, List<MarchingTroopData> loadout)
    {
        try
        {
            MarchStart marchStart = new MarchStart();
            // The event is held in an interface-typed local because the helper takes it by ref,
            // and a ref argument must be a variable of exactly the parameter type. The helper
            // fills the same object, so marchStart carries the common fields when it is sent.
            ICommonMarchEventData commonMarchEvent = marchStart;
            UpdateMarchStartWithCommonMarchData(ref commonMarchEvent, createMarchResponse, node, loadout);
            
            SendEvent(marchStart);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("MarchStart", ex);
        }
    }

    public static void CreateRally(CreateRallyRequest createRequest, CreateMarchResponse createMarchResponse, IMapObject node)
    {
        try
        {
            RallyCreate rallyCreateEvent = new RallyCreate();
            ICommonMarchEventData commonMarchEvent = rallyCreateEvent;
            UpdateMarchStartWithCommonMarchData(ref commonMarchEvent, createMarchResponse, node, createRequest.loadout);

            // The rally fields come from the request's wait time and the created march's slot
            // maximum, after the common march fields have been filled.
            rallyCreateEvent.rally_delay = createRequest.waitTime;
            rallyCreateEvent.rally_slots = createMarchResponse.march.RallySlotsMax;

            SendEvent(rallyCreateEvent);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("RallyCreate", ex);
        }
    }

    public static void JoinRally(JoinRallyRequest joinRequest, CreateMarchResponse createMarchResponse, IMapObject node)
    {
        try
        {
            RallyJoin rallyJoinEvent = new RallyJoin();
            ICommonMarchEventData commonMarchEvent = rallyJoinEvent;
            // rally_id must be set before the helper runs, because the helper looks up the joined
            // rally by this id to use the owner march's def for the march size.
            rallyJoinEvent.rally_id = joinRequest.rallyID;

            Rally rally = ServiceProvider.Current.GetRequiredService<RallyModel>().GetRally(joinRequest.rallyID);
            rallyJoinEvent.rally_slots = rally.OwnerMarch.March.RallySlotsMax;
            // The remaining slots count this join as taking one: 5 max and 2 used gives 5 - 2 - 1
            // = 2. The delay is the owner march's time until its next state change, in whole
            // seconds.
            rallyJoinEvent.rally_slots_remaining = rallyJoinEvent.rally_slots - rally.OwnerMarch.March.RallySlotsUsed - 1;
            rallyJoinEvent.rally_delay_remaining = (long) rally.OwnerMarch.March.TimeUntilStateChange.TotalSeconds;

            UpdateMarchStartWithCommonMarchData(ref commonMarchEvent, createMarchResponse, node, joinRequest.loadout);
            SendEvent(rallyJoinEvent);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("RallyJoin", ex);
        }
    }

    public static void BindGameCenterAccount(string accountID)
    {
        try
        {
            GameCenterAccountBind gcab = new GameCenterAccountBind
            {
                Game_Center_ID = accountID
            };
            SendEvent(gcab);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("BindGameCenterAccount", ex);
        }
    }

    public static void BindFacebookAccount(string accountID)
    {
        try
        {
            FacebookAcountBind fab = new FacebookAcountBind
            {
                Facebook_ID = accountID
            };
            SendEvent(fab);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("BindFacebookAccount", ex);
        }
    }

    public static void UpdateMarchStartWithCommonMarchData(ref ICommonMarchEventData marchStartEvent, CreateMarchResponse createMarchResponse, IMapObject node, List<MarchingTroopData> loadout)
    {
        try
        {
            // Fills every common march field on the given event from the create-march response,
            // the target node and the loadout. The node supplies level, owner and keep level only
            // when it implements the leveled or owned interfaces, and otherwise those fields are
            // 0. Any exception is logged and leaves the event partly filled, while the caller
            // still sends it.
            int destinationLevel = 0;
            ILeveledMapNode leveledMapNode = node as ILeveledMapNode;
            if (leveledMapNode != null)
            {
                destinationLevel = leveledMapNode.Level;
            }

            int ownerKeepLevel = GetOwnerKeepLevelFromMapNode(node);

            DataIDService didService = DataIDService.Current;
            Dictionary<string, int> troopTypes = new Dictionary<string, int>();
            long totalTroops = 0;
            // Troops whose def id does not resolve to a valid DataID are logged and left out of
            // both the total and the type map.
            for (int i = 0; i < loadout.Count; ++i)
            {
                MarchingTroopData troopData = loadout[i];
                DataID troopDID = didService.GetDataIDByID(troopData.troopDef);
                if (!troopDID.IsValid())
                {
                    Log.Error("Unabled to find DataID for troopDef {0}", troopData.troopDef);
                    continue;
                }

                totalTroops += troopData.quantity;
                // The indexer overwrites, so a troop def listed twice keeps the later quantity in
                // the map while totalTroops counts both.
                troopTypes[troopDID.Name] = (int) troopData.quantity;
            }

            PropertyModel propertyModel = ServiceProvider.Current.GetRequiredService<PropertyModel>();

            int maxMarchSize = 0;

            // A join uses the rally owner's march def for the size, looked up by the rally_id set
            // before this call; any other event uses the def of the newly created march.
            if (marchStartEvent is RallyJoin)
            {
                RallyJoin joinRally = (RallyJoin)marchStartEvent;
                Rally rally = ServiceProvider.Current.GetRequiredService<RallyModel>().GetRally(joinRally.rally_id);
                maxMarchSize = CreateMarchUtils.Instance.GetMaxMarchSize(rally.OwnerMarch.March.marchDef);
            }
            else
            {
                 maxMarchSize = CreateMarchUtils.Instance.GetMaxMarchSize(createMarchResponse.march.marchDef);
            }

            // The capacity buff is the max march size minus the city base property, e.g. 12000 max
            // and 10000 base give 2000; the speed buff is the driven marching-speed value.
            float marchCapacityBuff = (float)(maxMarchSize - propertyModel.GetValueForProperty(ReservedDataID.Property_MaxMarchSize_City));
            float marchSpeedBuff = (float)propertyModel.GetValueForProperty(ReservedDataID.Driven_MarchingSpeed);

            StaminaModel staminaModel = ServiceProvider.Current.GetRequiredService<StaminaModel>();
            int stamina = staminaModel.Stamina;
            // Stamina is read from the model before the response is applied, so this helper must
            // run before the stamina model takes the response.
            int stamUsed = GetConsumedStamina(createMarchResponse, stamina);

            MarchResponseObject march = createMarchResponse.march;

            marchStartEvent.march_iid = march.id.ToString();
            marchStartEvent.destination_x = (int)march.destination.Position.x;
            marchStartEvent.destination_y = (int)march.destination.Position.y;
            // A null node gives a null def name; the earlier as-casts also yield null for it,
            // leaving destination level and keep level at 0.
            marchStartEvent.destination_defname = node == null ? null : node.TypeID.Name;
            marchStartEvent.sop_shield = null;
            // Distance is the square root of the squared map distance between origin and
            // destination, e.g. (0,0) to (3,4) gives 5.
            marchStartEvent.march_distance = Mathf.Sqrt(MapCoordUtils.GetDistSquared(march.destination.Position, march.Origin.Position));
            marchStartEvent.march_speed = march.speed;
            marchStartEvent.march_type = march.marchDef;

            // For an owned node the destination id is its owner's id; otherwise it is the march's
            // destination node id, or null when there is none.
            IOwnedMapNode ownedMapNode = node as IOwnedMapNode;
            if (ownedMapNode != null)
            {
                marchStartEvent.destination_iid = ownedMapNode.Owner.ToString();
            }
            else
            {
                marchStartEvent.destination_iid = march.destinationNodeId == null ? null : march.destinationNodeId.ToString();
            }

            marchStartEvent.destination_level = destinationLevel;
            marchStartEvent.destination_keep_level = ownerKeepLevel;
            marchStartEvent.group_allegiance = null;
            marchStartEvent.march_capacity = maxMarchSize;
            marchStartEvent.marching_total = (int) totalTroops;
            marchStartEvent.marching_troops = troopTypes;
            // Start is the march's last state change and end its next client-side state change,
            // both as epoch milliseconds.
            marchStartEvent.march_start_ts = ConvertToMillisSinceEpoch(march.lastStateChange);
            marchStartEvent.march_end_ts = ConvertToMillisSinceEpoch(march.clientNextStateChange);
            marchStartEvent.buff_marching_speed = marchSpeedBuff;
            marchStartEvent.buff_marching_capacity = marchCapacityBuff;
            marchStartEvent.stamina_available = stamina;
            marchStartEvent.stamina_consumed = stamUsed;
        }
        catch (Exception ex)
        {
            LogAnalyticsError("UpdateMarchStartWithCommonMarchData", ex);
        }
    }

    private static int GetConsumedStamina(CreateMarchResponse createMarchResponse, int currentStamina)
    {
        // We have to compute stamina_used because it is not available in the response object right now. Also, stamina consumed for monster groups & others currently not available in the client
        int stamUsed = 0;
        // Returns the stamina before the march minus the stamina the response reports, e.g. 80
        // before and 70 after gives 10; with no stamina block in the response the result is 0. A
        // response reporting more stamina than before yields a negative value.
        if (createMarchResponse.stamina != null)
        {
            stamUsed = currentStamina - createMarchResponse.stamina.Stamina;
        }
        return stamUsed;
    }
    private static int GetOwnerKeepLevelFromMapNode(IMapObject node)
    {
        // Get the keep level at the node involved in this march (if this is a node as well)
        int ownerKeepLevel = 0;

        // Returns 0 for a null node, for a node that is not owned, and for an owner missing from
        // the metadata cache; otherwise it returns the level of the owner's home.
        IOwnedMapNode onwedMapNode = node as IOwnedMapNode;
        if (onwedMapNode == null)
        {
            return 0;
        }

        Guid ownerGuid = onwedMapNode.Owner;
        MapObjectMetadataCache metaDataCache = ServiceProvider.Current.GetRequiredService<MapObjectMetadataCache>();
        PlayerMetadata metaData;

        // try to see if the owner has data for the keep level (they probably should)
        if (metaDataCache.TryGetOwnerMetadata(ownerGuid, out metaData))
        {
            ownerKeepLevel = metaData.Home.Level;
        }

        return ownerKeepLevel;
    }
    /// <summary>
    /// when props are all done, rename this. As of Tutorial rev 20, this is what we should use
    /// </summary>
    public static void TutorialAnalyticStageV2(string[] parameters)
    {
        try
        {
            GenericTutorialEvent tutorialEvent = new GenericTutorialEvent();
            // parameters[0] is required, so an empty array throws and is logged; the second
            // element, when present, is the step, and any further elements are ignored.
            tutorialEvent.tutorial_name = parameters[0];
            tutorialEvent.tutorial_step = string.Empty;
            if(parameters.Length > 1)
            {
                tutorialEvent.tutorial_step = parameters[1];
            }
            SendEvent(tutorialEvent);
        }
        catch(Exception ex)
        {
            LogAnalyticsError("TutorialAnalyticStageV2", ex);
        }
    }

    public static void TimerCanceled(string canceledIID, DataID canceledDID, CanceledType canceledType, int remainingSeconds, float refundMult)
    {
        try
        {
            // An invalid DataID reports an empty def name instead of its Name; the refund
            // multiplier and remaining seconds are passed through unchanged.
            TimerCanceled canceled = new TimerCanceled
            {
                canceled_iid = canceledIID,
                canceled_defname = canceledDID == DataID.Invalid ? string.Empty : canceledDID.Name,
                canceled_type = canceledType,
                remaining_seconds = remainingSeconds,
                refunded_multiplier = refundMult
            };
            
            SendEvent(canceled);
        }
        catch(Exception ex)
        {
            LogAnalyticsError("TimerCanceled", ex);
        }
    }

    public static TimerRushed PrepareTimerRushedEvent(string instanceId, string friendlyName, string instanceType, long rushCost, long rushTimeSeconds, int targetLevel, DateTime targetStart)
    {
        try
        {
            // The constructor takes positional arguments, so their order must keep matching its
            // parameters: rushCost is passed at two positions with 0 between them, and the target
            // start is converted to epoch milliseconds.
            TimerRushed rushedEvent = new TimerRushed(
                instanceId,
                friendlyName,
                instanceType,
                rushCost,
                0,
                rushCost,
                rushTimeSeconds,
                targetLevel,
                ConvertToMillisSinceEpoch(targetStart)
            );

            return rushedEvent;
        }
        catch(Exception ex)
        {
            LogAnalyticsError("PrepareTimerRushedEvent", ex);
            return null;
        }
    }

    public static void FinalizeTimerRushedEvent(TimerRushed timerRushed)
    {
        try
        {
            SendEvent(timerRushed);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("FinalizeTimerRushedEvent", ex);
        }
    }

    public static void AllegianceOfferAccept(OfferResponseObject offer)
    {
        try
        {
            SendEvent(new AllegianceAcceptOffer
            {
                vassal_id = offer.VassalId.ToString(),
                liege_id = offer.LiegeId.ToString(),
                offer_type = offer.type
            });
        }
        catch(Exception ex)
        {
            LogAnalyticsError("AllegianceOfferAccept", ex);
        }
    }

    public static void AllegianceOfferCreate(Guid vassal, Guid liege, string type, AllegianceService.CreateOfferStatus status, NotifyList<Offer> offers)
    {
        try
        {
            // is_public_slot is true only for an accepted "PETITION". is_symmetric_offer is true
            // when the offers list already holds an offer with the same liege and the same vassal;
            // the loop stops at the first match.
            AllegianceCreateOffer createOffer = new AllegianceCreateOffer();
            createOffer.liege_id = liege.ToString();
            createOffer.vassal_id = vassal.ToString();
            createOffer.offer_type = type;
            createOffer.is_public_slot = type == "PETITION" && status == AllegianceService.CreateOfferStatus.Accepted;
            bool symmetric = false;
            for(int i = 0; i < offers.Count; i++)
            {
                if(liege == offers[i].offer.LiegeId &&
                    vassal == offers[i].offer.VassalId)
                {
                    symmetric = true;
                    break;
                }
            }
            createOffer.is_symmetric_offer = symmetric;
            SendEvent(createOffer);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("AllegianceOfferCreate", ex);
        }
    }

    public static void AllegianceOfferDelete(OfferResponseObject offer)
    {
        try
        {
            SendEvent(new AllegianceDeleteOffer
            {
                vassal_id = offer.VassalId.ToString(),
                liege_id = offer.LiegeId.ToString(),
                offer_type = offer.type
            });
        }
        catch (Exception ex)
        {
            LogAnalyticsError("AllegianceOfferDelete", ex);
        }
    }

    public static void AlleigancePledgeBreak(Guid vassal, Guid liege, Guid playerId)
    {
        try
        {
            // break_type is "Liege" when playerId equals the vassal and "Vassal" otherwise.
            SendEvent(new AllegianceBreakPledge
            {
                vassal_id = vassal.ToString(),
                liege_id = liege.ToString(),
                break_type = playerId == vassal ? "Liege" : "Vassal"
            });
        }
        catch (Exception ex)
        {
            LogAnalyticsError("AlleigancePledgeBreak", ex);
        }
    }
    
    public static void OfferBuyTap(
            MtxOfferModel.StoreDisplayOfferData data,
            Product product,
            Guid buyTapResolvedPairingGuid,
            Guid uiSourcePairingGuid
        )
    {
        try
        {
            // A product passed in takes precedence over the product carried by the offer data.
            Product productInfo = product ?? (data == null ? null : data.Product);

            bool missingOfferData = data == null;
            // The short-circuit keeps data.RawOfferData from being read when data is null; offer
            // fields then fall back to an empty name, end time 0 and empty reward maps.
            bool missingRawOfferData = missingOfferData || data.RawOfferData == null;

            bool missingProductData = productInfo == null;

            // Price fields are empty or null when no product is known; the wallet snapshot and
            // reward maps come from the shared helpers below.
            OfferBuyTap buyTapEvent = new OfferBuyTap()
            {
                offer_defname = missingRawOfferData ? string.Empty : GetDidName(data.RawOfferData.OfferDefId),
                offer_endtime = missingRawOfferData ? 0 : ConvertToMillisSinceEpoch(data.RawOfferData.AvailableUntilTime),
                store_platform = IapService.Current.StorePlatform.ToString(),
                locale = LocalizationService.Current.CurrentLocale ?? string.Empty,
                currency = missingProductData ? string.Empty : (productInfo.metadata.isoCurrencyCode ?? string.Empty),
                gross_local = missingProductData ? default(double?) : Convert.ToDouble(productInfo.metadata.localizedPrice),
                wallet_currency = GetWalletMap(),
                purchase_items = missingRawOfferData ? new Dictionary<string, long>() : GenerateRewardItemsMap(data.RawOfferData.FulfillResponse),
                purchase_xp = missingRawOfferData ? new Dictionary<string, long>() : GenerateRewardExpMap(data.RawOfferData.FulfillResponse)
            };
            // A Guid.Empty pairing id is sent as null, so only paired events carry an id that
            // later events can be matched on.
            buyTapEvent.buytapresolved_pairing_id = Guid.Empty.Equals(buyTapResolvedPairingGuid) ? 
                null : 
                buyTapResolvedPairingGuid.ToString();
            buyTapEvent.ui_funnel_id = Guid.Empty.Equals(uiSourcePairingGuid) ? 
                null :
                uiSourcePairingGuid.ToString();

           SendEvent(buyTapEvent);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("OfferBuyTap", ex);
        }
    }

    public static void RestoreTransactions(string restoreReason)
    {
        try
        {

            RestoreTransactions restore = new RestoreTransactions()
            {
                restore_reason = restoreReason
            };

            SendEvent(restore);

        }
        catch (Exception ex)
        {
            LogAnalyticsError("RestoreTransactions", ex);
        }
    }

    public static void BuyTapResolved(
            MtxOfferModel.StoreDisplayOfferData data,
            Product purchasedProductInfo,
            Guid offerBuyTapPairingGuid
        )
    {
        try
        {
            // Offer fields fall back to empty values when the offer or its raw data is missing,
            // and product fields when no product is given.
            bool missingOfferData = data == null || data.RawOfferData == null;
            bool missingProductData = purchasedProductInfo == null;
            // just_purchased and the pairing id depend only on whether a non-empty buy-tap pairing
            // guid was passed.
            bool diDoesMatchBuyTap = !Guid.Empty.Equals(offerBuyTapPairingGuid);
            Log.Trace("BuyTapResolved missingOfferData [{0}], missingProductData [{1}]",
                missingOfferData,
                missingProductData);

            BuyTapResolved resolvedEvent = new BuyTapResolved()
            {
                offer_defname = missingOfferData ? string.Empty : GetDidName(data.RawOfferData.OfferDefId),
                offer_endtime = missingOfferData ? 0 : ConvertToMillisSinceEpoch(data.RawOfferData.AvailableUntilTime),
                store_platform = IapService.Current.StorePlatform.ToString(),
                locale = LocalizationService.Current.CurrentLocale ?? string.Empty,
                currency = missingProductData ? string.Empty : (purchasedProductInfo.metadata.isoCurrencyCode ?? string.Empty),
                gross_local = missingProductData ? default(double?) : Convert.ToDouble(purchasedProductInfo.metadata.localizedPrice),
                wallet_currency = GetWalletMap(),
                purchased_items = missingOfferData ? new Dictionary<string, long>() : GenerateRewardItemsMap(data.RawOfferData.FulfillResponse),
                purchased_xp_gained = missingOfferData ? new Dictionary<string, long>() : GenerateRewardExpMap(data.RawOfferData.FulfillResponse),
                transaction_id = missingProductData ? string.Empty : purchasedProductInfo.transactionID,
                just_purchased = diDoesMatchBuyTap,
                offerbuytap_pairing_id = diDoesMatchBuyTap ? offerBuyTapPairingGuid.ToString() : null
            };
            // Do not send a localized price value if our triggering OfferBuyTap event isn't set

            if(diDoesMatchBuyTap)
            {
                // Only for a paired purchase with a known product is revenue also reported
                // directly to plugin targets, before the event itself is sent.
                var am = ServiceProvider.Current.GetRequiredService<AnalyticsManager>();
                if(!missingProductData)
                {
                    // FirstOrDefault gives null when no target of that type is registered, and the
                    // as-cast keeps it null, so a missing plugin is skipped.
                    SwrvePlugin sp = am.Targets.FirstOrDefault(t => t is SwrvePlugin) as SwrvePlugin;
                    if(sp != null)
                    {
                        sp.Iap(purchasedProductInfo);
                    }
                    AdjustPlugin ap = am.Targets.FirstOrDefault(t => t is AdjustPlugin) as AdjustPlugin;
                    if(ap != null)
                    {
                        ap.TrackRevenue(Convert.ToDouble(purchasedProductInfo.metadata.localizedPrice),
                            purchasedProductInfo.metadata.isoCurrencyCode);
                    }

                }
            }

            SendEvent(resolvedEvent);
        }
        catch(Exception ex)
        {
            LogAnalyticsError("BuyTapResolved", ex);
        }
    }

    public static void BuyTapFailed(
            MtxOfferModel.StoreDisplayOfferData data,
            Product purchasedProductInfo,
            Guid offerBuyTapPairingGuid,
            UnityEngine.Purchasing.PurchaseFailureReason failureReason
        )
    {
        try
        {
            // Same shape as BuyTapResolved without wallet or rewards, plus the store's failure
            // reason as text; nothing is reported to plugin targets.
            bool missingOfferData = data == null || data.RawOfferData == null;
            bool missingProductData = purchasedProductInfo == null;
            bool diDoesMatchBuyTap = !Guid.Empty.Equals(offerBuyTapPairingGuid);
            Log.Trace("BuyTapFailed missingOfferData [{0}], missingProductData [{1}]",
                missingOfferData,
                missingProductData);

            BuyTapFailed resolvedEvent = new BuyTapFailed()
            {
                offer_defname = missingOfferData ? string.Empty : GetDidName(data.RawOfferData.OfferDefId),
                offer_endtime = missingOfferData ? 0 : ConvertToMillisSinceEpoch(data.RawOfferData.AvailableUntilTime),
                store_platform = IapService.Current.StorePlatform.ToString(),
                locale = LocalizationService.Current.CurrentLocale ?? string.Empty,
                currency = missingProductData ? string.Empty : ((purchasedProductInfo.metadata.isoCurrencyCode) ?? string.Empty),
                gross_local = missingProductData ? default(double?) : Convert.ToDouble(purchasedProductInfo.metadata.localizedPrice),
                transaction_id = missingProductData ? string.Empty : purchasedProductInfo.transactionID,
                offerbuytap_pairing_id = diDoesMatchBuyTap ? offerBuyTapPairingGuid.ToString() : null,
                fail_reason = failureReason.ToString()
            };


            SendEvent(resolvedEvent);
        }
        catch(Exception ex)
        {
            LogAnalyticsError("BuyTapFailed", ex);
        }
    }

    public static void ClaimedOffer(
            MtxOfferModel.StoreDisplayOfferData triggeringPurchaseOfferData,
            Product triggeringPurchaseProductInfo,
            string triggeringTransactionId,
            ClaimResponse claimResponse,
            IapService iapService
        )
    {
        try
        {
            // Flatten out all the purchases from the claim response that were not our triggering purchase
            bool claimResponseMissing = claimResponse == null || claimResponse.Purchases == null;
            // Sends one ClaimedOffer per purchase in the claim response, plus one for the
            // triggering transaction when the response lacks it. Example: a response holding T2
            // and T3 for trigger T1 sends T1 with empty rewards, then T2 and T3. A null response
            // or purchase list sends just the triggering event and returns.
            var locale = LocalizationService.Current.CurrentLocale ?? string.Empty;
            // All is true for an empty purchase list, so an empty response also produces the
            // triggering event before the loop runs zero times.
            if(claimResponseMissing ||
                claimResponse.Purchases.All(p => p.TransactionId != triggeringTransactionId))
            {
                bool missingTriggeringOfferData = triggeringPurchaseOfferData == null || triggeringPurchaseOfferData.RawOfferData == null;
                bool missingTriggeringProductData = triggeringPurchaseProductInfo == null;

                ClaimedOffer triggeringOfferEvent = new ClaimedOffer()
                {
                    offer_defname = missingTriggeringOfferData ? string.Empty : GetDidName(triggeringPurchaseOfferData.RawOfferData.OfferDefId),
                    store_platform = iapService.StorePlatform.ToString(),
                    locale = locale,
                    currency = missingTriggeringProductData ? string.Empty : (triggeringPurchaseProductInfo.metadata.isoCurrencyCode ?? string.Empty),
                    gross_local = missingTriggeringProductData ? default(double?) : Convert.ToDouble(triggeringPurchaseProductInfo.metadata.localizedPrice),
                    purchased_items = new Dictionary<string, long>(),
                    purchased_xp_gained = new Dictionary<string, long>(),
                    transaction_id = triggeringTransactionId,
                    first_claim_time = null,
                    transaction_that_triggered_claim = triggeringTransactionId
                };
            
                SendEvent(triggeringOfferEvent);
                // No need to continue processing claimResponse as it is no longer relevant to this event
                if(claimResponseMissing)
                    return;
            }

            // Send analytics for all the resulting purchases in this response (may not include triggering purchase)
            foreach(var purchase in claimResponse.Purchases)
            {
                // Determine if this is the "triggering purchase"
                // or some other transactions that resulted from a
                // purchase (or purchase restoration)
                var transactionId = purchase.TransactionId;
                bool missingOfferData = true;
                bool missingProductData = true;
                MtxOfferModel.StoreDisplayOfferData dataToUse = null;
                Product productInfoToUse = null;
                // Only the triggering purchase gets offer data and the captured product; every
                // other purchase reports an empty def name and the first known product whose
                // store-specific id, or plain id when that is null, equals the purchase's product
                // id.
                if (triggeringTransactionId == transactionId)
                {
                    // This purchase is the triggering purchase, use the captured raw data
                    missingOfferData = triggeringPurchaseOfferData == null || triggeringPurchaseOfferData.RawOfferData == null;
                    dataToUse = triggeringPurchaseOfferData;
                    missingProductData = triggeringPurchaseProductInfo == null;
                    productInfoToUse = triggeringPurchaseProductInfo;
                }
                else
                {
                    // This purchase is not the triggering purchase, need to group by ProductId...
                    missingOfferData = true;

                    // Determine product info
                    productInfoToUse = Array.Find(iapService.AllKnownProducts, product =>
                        (product.definition.storeSpecificId ?? product.definition.id) == purchase.ProductId);
                    missingProductData = productInfoToUse == null;
                }
            
                // transaction_id comes from the product used, not from purchase.TransactionId.
                // first_claim_time is null when the purchase's first attempt time is at or before
                // the epoch, which includes an unset default DateTime.
                ClaimedOffer claimedEvent = new ClaimedOffer()
                {
                    offer_defname = missingOfferData ? string.Empty : GetDidName(dataToUse.RawOfferData.OfferDefId),
                    store_platform = iapService.StorePlatform.ToString(),
                    locale = locale,
                    currency = missingProductData ? string.Empty : (productInfoToUse.metadata.isoCurrencyCode ?? string.Empty),
                    gross_local = missingProductData ? default(double?) : Convert.ToDouble(productInfoToUse.metadata.localizedPrice),
                    purchased_items = GenerateRewardItemsMap(purchase),
                    purchased_xp_gained = GenerateRewardExpMap(purchase),
                    transaction_id = missingProductData ? string.Empty : productInfoToUse.transactionID,
                    first_claim_time = purchase.FirstAttemptTime <= AnalyticsEpoch ? default(long?) :
                        ConvertToMillisSinceEpoch(purchase.FirstAttemptTime),
                    transaction_that_triggered_claim = triggeringTransactionId
                };
            
                SendEvent(claimedEvent);
            }
        }
        catch(Exception ex)
        {
            LogAnalyticsError("ClaimedOffer", ex);
        }
    }

    public static void EnterOfferStore(
            Guid offerBuyTapPairingGuid
        )
    {
        try
        {
            // offer_defs maps each offer's position in the sorted store list, as the string key
            // "0", "1" and so on, to its raw offer def id; it stays null when the model has no
            // sorted list. Every listed offer must carry RawOfferData.
            var sortedList = MtxOfferModel.Current.SortedStoreData;
            Dictionary<string, long> offerDefs = null;
            if (sortedList != null)
            {
                offerDefs = new Dictionary<string, long>();
                for (int i = 0; i < sortedList.Count; i++)
                {
                    offerDefs[i.ToString()] = sortedList[i].RawOfferData.OfferDefId;
                }
            }
            EnterOfferStore analyticEvent =
                new EnterOfferStore()
                {
                    platform = IapService.Current.StorePlatform.ToString(),
                    ui_funnel_id = Guid.Empty.Equals(offerBuyTapPairingGuid) ? null : offerBuyTapPairingGuid.ToString(),
                    offer_defs = offerDefs
                };

            SendEvent(analyticEvent);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("EnterOfferStore", ex);
        }
    }

    public static void ExitOfferStore(
            Guid offerBuyTapPairingGuid
        )
    {

        try
        {

            // Builds the same position-to-def map as EnterOfferStore from the list at exit time,
            // so the two events can be compared when the list changed while the store was open.
            var sortedList = MtxOfferModel.Current.SortedStoreData;

            Dictionary<string, long> offerDefs = null;

            if (sortedList != null)
            {
                offerDefs = new Dictionary<string, long>();
                for (int i = 0; i < sortedList.Count; i++)
                {
                    offerDefs[i.ToString()] = sortedList[i].RawOfferData.OfferDefId;
                }
            }

            ExitOfferStore analyticEvent = new ExitOfferStore()
            {
                platform = IapService.Current.StorePlatform.ToString(),
                ui_funnel_id = Guid.Empty.Equals(offerBuyTapPairingGuid) ?
                    null :
                    offerBuyTapPairingGuid.ToString(),
                offer_defs = offerDefs
            };

            SendEvent(analyticEvent);

        }
        catch (Exception ex)
        {
            LogAnalyticsError("ExitOfferStore", ex);
        }
    }

    public static void EnterInterstitial(
            MtxOfferModel.StoreDisplayOfferData data,
            Guid offerBuyTapPairingGuid
        )
    {
        try
        {
            // Offer data, when given, must carry RawOfferData, since only data itself is checked
            // for null; price fields come from the offer's own product.
            bool missingOfferData = data == null;
            bool missingProductData = missingOfferData || data.Product == null;

            EnterInterstitial analyticEvent = new EnterInterstitial()
            {
                platform = IapService.Current.StorePlatform.ToString(),
                offer_defname = missingOfferData ? string.Empty : GetDidName(data.RawOfferData.OfferDefId),
                locale = LocalizationService.Current.CurrentLocale ?? string.Empty,
                currency = missingProductData ? string.Empty : (data.Product.metadata.isoCurrencyCode ?? string.Empty),
                gross_local = missingProductData ? default(double?) : Convert.ToDouble(data.Product.metadata.localizedPrice),
                ui_funnel_id = Guid.Empty.Equals(offerBuyTapPairingGuid) ?
                    null :
                    offerBuyTapPairingGuid.ToString()
            };

            SendEvent(analyticEvent);

        }
        catch (Exception ex)
        {
            LogAnalyticsError("EnterInterstitial", ex);
        }
    }

    public static void ExitInterstitial(
            MtxOfferModel.StoreDisplayOfferData data,
            Guid enterInterstitialPairingGuid
        )
    {

        try
        {
            // Same fields as EnterInterstitial; the pairing id passed here is the one from the
            // matching enter event.
            bool missingOfferData = data == null;
            bool missingProductData = missingOfferData || data.Product == null;

            ExitInterstitial analyticEvent = new ExitInterstitial()
            {
                platform = IapService.Current.StorePlatform.ToString(),
                offer_defname = missingOfferData ? string.Empty : GetDidName(data.RawOfferData.OfferDefId),
                locale = LocalizationService.Current.CurrentLocale ?? string.Empty,
                currency = missingProductData ? string.Empty : (data.Product.metadata.isoCurrencyCode ?? string.Empty),
                gross_local = missingProductData ? default(double?) : Convert.ToDouble(data.Product.metadata.localizedPrice),
                ui_funnel_id = Guid.Empty.Equals(enterInterstitialPairingGuid) ?
                    null :
                    enterInterstitialPairingGuid.ToString()
            };

            SendEvent(analyticEvent);

        }
        catch (Exception ex)
        {
            LogAnalyticsError("ExitInterstitial", ex);
        }
    }


    private static string GetDidName(long did)
    {
        // Falls back to the numeric id as text when the id resolves to DataID.Invalid or to a null
        // name, so map keys built from it are never null; an unknown id 12345 gives "12345".
        DataID d = DataIDService.Current.GetDataIDByID(did);
        if (d == DataID.Invalid)
        {
            return did.ToString();
        }
        return d.Name ?? did.ToString();
    }


    /// <summary>
    /// Generates a mapping for an FulfillResponseBundle response in the format needed for analytics
    /// </summary>
    public static Dictionary<string, long> GenerateRewardItemsMap(FulfillServiceClient.FulfillResponse.Bundle rewardBundle)
    {
        var outputMap = new Dictionary<string, long>();
        // A null bundle or item list yields an empty map.
        if(rewardBundle == null || rewardBundle.Items == null)
        {
            return outputMap;
        }
        // Quantities are summed per resolved name, so two entries of the same item, 100 and 50,
        // give one key with 150; ids that fall back to the same text also merge.
        foreach(var item in rewardBundle.Items)
        {
            string itemName = GetDidName(item.Def);
            long existing;
            outputMap.TryGetValue(itemName, out existing);
            outputMap[itemName] = existing + item.Quantity;
        }
        return outputMap;
    }

    /// <summary>
    /// Generates a mapping for an OfferClaimedPurchase.ItemsGiven response in the format needed for analytics
    /// </summary>
    public static Dictionary<string, long> GenerateRewardItemsMap(ClaimedPurchase purchase)
    {
        // Same summing as the bundle overload, over the items given by a claimed purchase; a null
        // purchase or item list yields an empty map.
        var outputMap = new Dictionary<string, long>();
        if(purchase == null || purchase.ItemsGiven == null)
        {
            return outputMap;
        }
        foreach(var item in purchase.ItemsGiven)
        {
            string itemName = GetDidName(item.Def);
            long existing;
            outputMap.TryGetValue(itemName, out existing);
            outputMap[itemName] = existing + item.Quantity;
        }
        return outputMap;
    }

    /// <summary>
    /// Generates a mapping for an OfferClaimedPurchase.XpGiven response in the format needed for analytics
    /// </summary>
    public static Dictionary<string, long> GenerateRewardExpMap(ClaimedPurchase purchase)
    {
        // Sums XP quantities per resolved def name for a claimed purchase; a null purchase or XP
        // list yields an empty map.
        var outputMap = new Dictionary<string, long>();
        if(purchase == null || purchase.XpGiven == null)
        {
            return outputMap;
        }
        foreach(var item in purchase.XpGiven)
        {
            string itemName = GetDidName(item.Def);
            long existing;
            outputMap.TryGetValue(itemName, out existing);
            outputMap[itemName] = existing + item.Quantity;
        }
        return outputMap;
    }

    /// <summary>
    /// Generates a mapping for an FulfillResponseBundle's XP in the format needed for analytics
    /// </summary>
    public static Dictionary<string, long> GenerateRewardExpMap(FulfillServiceClient.FulfillResponse.Bundle rewardBundle)
    {
        // Sums the bundle's XP entries per resolved def name, e.g. two grants of 30 and 20 for the
        // same experience type give 50.
        var outputMap = new Dictionary<string, long>();
        if(rewardBundle == null || rewardBundle.XP == null)
        {
            return outputMap;
        }
        foreach(var exp in rewardBundle.XP)
        {
            string expName = GetDidName(exp.Def);
            long existing;
            outputMap.TryGetValue(expName, out existing);
            outputMap[expName] = existing + exp.Quantity;
        }
        return outputMap;
    }

    public static Dictionary<string, long> GetWalletMap()
    {
        // Snapshots the cached wallet as name-to-quantity; ToDictionary throws when two wallet
        // items resolve to the same name, and the calling event's catch then logs instead of
        // sending.
        return ServiceProvider.Current.GetRequiredService<InventoryCache>().GetItems(ReservedDataID.WalletBag)
        .ToDictionary(
            i => GetDidName(i.item_def),
            i => i.quantity
        );
    }

    public static void SetTitle(DataID sop, Guid player, DataID title, Dictionary<DataID, float> buffs)
    {
        try
        {
            // The title buffs are taken from the caller's map, with DataID keys turned into names
            // by GetBuffMap.
            SoPSetTitle e = new SoPSetTitle
            {
                sop_def = sop.Name,
                target_player_id = player.ToString(),
                title_def = title.Name,
                title_buffs = GetBuffMap(buffs)
            };
            SendEvent(e);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("SetTitle", ex);
        }

    }

    public static void RemoveTitle(DataID sop, Guid player, DataID title)
    {
        try
        {
            // removal_type is "self" when the target is the current player and "owner" otherwise;
            // buffs come from the title's static metadata rather than from the caller.
            SoPRemoveTitle e = new SoPRemoveTitle
            {
                sop_def = sop.Name,
                target_player_id = player.ToString(),
                removal_type = (player == ServiceProvider.Current.GetRequiredService<PlayerModel>().MyPlayer.PlayerId) ? "self" : "owner",
                title_def = title.Name,
                title_buffs = GetBuffMap(StaticDataProvider.Get<TitleMetadataTable>().Get(title).TitleBuffs)
            };
            SendEvent(e);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("RemoveTitle", ex);
        }
    }

    public static void KingdomChat(string message, string error)
    {
        try
        {
            // Follower count and tier come from the player's allegiance at send time, alongside
            // the error code of the send attempt.
            KingdomChat e = new KingdomChat
            {
                message = message,
                error_code = error,
                allegiance_followers = ServiceProvider.Current.GetService<AllegianceModel>().MyAllegiance.Followers,
                allegiance_tier = ServiceProvider.Current.GetService<AllegianceModel>().MyAllegiance.Height,
                msg_language = LocalizationService.Current.CurrentLocale
            };
            SendEvent(e);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("KingdomChat", ex);
        }
    }

    public static void UIPanelOpen(PanelType currentPanel, PanelType previousPanel, string tabPanel = null)
    {
        try
        {
            // Panel ids are the integer values of the PanelType enum; a missing tab is sent as an
            // empty string.
            UIPanelOpen e = new UIPanelOpen
            {
                panel_name = currentPanel.ToString(),
                panel_id = (int) currentPanel,
                previous_panel_name = previousPanel.ToString(),
                previous_panel_id = (int) previousPanel,
                tab_name = tabPanel ?? string.Empty,
            };
            SendEvent(e);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("UIOpenPanel", ex);
        }
    }


    public static void AllegianceChat(string message, string error, GameClient.ChatFeed.Channel channel)
    {
        try
        {
            AllegianceChat e = new AllegianceChat
            {
                message = message,
                error_code = error
            };
            AllegiancePlayer me = ServiceProvider.Current.GetService<AllegianceModel>().MyAllegiance;
            e.allegiance_tier = me.Height;
            e.msg_language = LocalizationService.Current.CurrentLocale;
            // Room type and size depend on the channel: the follower room uses the player's own
            // follower count, the liege room the liege's follower count, and the full room sets no
            // size. Any other channel leaves both unset.
            switch (channel)
            {
                case GameClient.ChatFeed.Channel.LowerAllegiance:
                    e.room_type = "follower";
                    e.room_size = me.Followers;
                    break;
                case GameClient.ChatFeed.Channel.UpperAllegiance:
                    e.room_type = "liege";
                    e.room_size = me.Bannermen.Liege.Followers;
                    break;
                case GameClient.ChatFeed.Channel.FullAllegiance:
                    e.room_type = "full";
                    break;
            }
            SendEvent(e);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("AllegianceChat", ex);
        }
    }

    public static void ClaimDailyReward(int dayClaimed, RewardListing rewardListing, ClaimDailyReward.RewardType rewardType)
    {
        try
        {
            ClaimDailyReward claimDailyReward = new ClaimDailyReward (dayClaimed, rewardListing, rewardType);
            SendEvent(claimDailyReward);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("ClaimDailyReward", ex);
        }
    }

    #region RatingPrompt

    public static void RatingPromptOpen (string iid, string panelName, string trigger)
    {
        try
        {
            string device_type;

            // The editor check comes first, so running in the editor reports the editor label
            // whatever the build target; any other non-Android platform reports the apple label.
            if(UnityEngine.Application.isEditor)
            {
                device_type = editor;
            }
            else if(UnityEngine.Application.platform == RuntimePlatform.Android)
            {
                device_type = android;
            }
            else
            {
                device_type = apple;
            }

            RatingPromptOpen ratingPromptOpenEvent = new RatingPromptOpen ()
            {
                rating_IID = iid,
                panel_name = panelName,
                trigger = trigger,
                device_type = device_type
            };

            SendEvent (ratingPromptOpenEvent);
        }
        catch ( Exception ex )
        {
            LogAnalyticsError ("RatingPromptOpen", ex);
        }
    }

    public static void RatingPromptClose (string iid, string panelName, int starRating, string promptAnswer )
    {
        try
        {
            RatingPromptClose ratingPromptCloseEvent = new RatingPromptClose ()
            {
                rating_IID = iid,
                panel_name = panelName,
                star_rating = starRating,
                prompt_answer = promptAnswer
            };

            SendEvent (ratingPromptCloseEvent);
        }
        catch ( Exception ex )
        {
            LogAnalyticsError ("RatingPromptClose", ex);
        }
    }

    #endregion

    public static void ReadMessage(IMessage message)
    {
        try
        {
            // content_key is the message text only for a SystemMessage; every other message type
            // sends an empty key.
            ReadMessageEvent inboxEvent = new ReadMessageEvent
            {
                msg_type = message.FeedEventData.EventType,
                category = message.PanelType.ToString(),
                created_ts = ConvertToMillisSinceEpoch(message.Timestamp),
                was_unread = message.Unread
            };
            string contentKey = String.Empty;
            if (message is SystemMessage)
            {
                SystemMessage systemMessage = (SystemMessage)message;
                contentKey = systemMessage.Message;
            }
            inboxEvent.content_key = contentKey;
            SendEvent(inboxEvent);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("ReadMessage", ex);
        }
    }

    public static void SendResyncStart(ResyncService.ResyncRequest obj)
    {
        // These three have no try block here: SendEvent logs failures in sending, but an exception
        // from the event constructor reaches the caller.
        SendEvent(new ResyncStart(obj));
    }

    public static void SendResyncRequest(ResyncService.ResyncRequest obj)
    {
        SendEvent(new GameClient.ResyncRequest(obj));
    }

    public static void SendResyncEnd(ResyncService.ResyncRequest obj)
    {
        SendEvent(new ResyncEnd(obj));
    }

    public static Dictionary<string, float> GetBuffMap(Dictionary<DataID, float> buffs)
    {
        // Converts DataID keys to their names; two keys with the same name make Add throw.
        var newDict = new Dictionary<string, float>();

        foreach (var key in buffs.Keys)
        {
            newDict.Add(key.Name, buffs[key]);
        }

        return newDict;
    }

    public static void EnterGameMode(string sceneType)
    {
        try
        {
            SendEvent(new EnterGameMode { scene_type = sceneType });
        }
        catch (Exception ex)
        {
            LogAnalyticsError("EnterGameMode", ex);
        }
    }

    public static void GameDisconnect(string reason, string error)
    {
        try
        {
            // The reason is sent as the summary and the error as the verbose text.
            SendEvent(new GameDisconnect
            {
                error_verbose = error,
                error_summary = reason
            });
        }
        catch (Exception ex)
        {
            LogAnalyticsError("GameDisconnect", ex);
        }
    }

    public static void ExitGame()
    {
        try
        {
            ExitGame exit = new ExitGame();
            SendEvent(exit);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("ExitGame", ex);
        }
    }

    public static void EnterGame()
    {
        try
        {
            // RequestAdvertisingIdentifierAsync returns false where the platform cannot supply the
            // id; the event is then sent at once with an empty id. Otherwise it is sent later from
            // the callback with whatever id arrives, outside this try block.
            EnterGame enterEvent = new EnterGame
            {
                app_language = LocalizationService.Current.CurrentLocale,
                client_build = AppInfo.Version.FullVersionString,
                client_timezone = TimeZone.CurrentTimeZone.StandardName,
                device_os = SystemInfo.operatingSystem,
                device_culture = Application.systemLanguage.ToString(),
                push_notifications = false,
                idfa = string.Empty,
                device_type = android,
                apple_model = string.Empty,
                android_model = SystemInfo.deviceModel,
                idfv = string.Empty
            };

            if(!UnityEngine.Application.RequestAdvertisingIdentifierAsync(
                (string advertisingId, bool trackingEnabled, string error) =>
                {
                    enterEvent.android_adid = advertisingId;
                    SendEvent(enterEvent);
                }))
            {
                enterEvent.android_adid = string.Empty;
                SendEvent(enterEvent);
            }
        }
        catch (Exception ex)
        {
            LogAnalyticsError("EnterGame", ex);
        }
    }

    public static void PlayerAuthenticated()
    {
        // Unlike EnterGame, the event is sent only from the advertising-id callback. The locale is
        // read from PlayerPrefs instead of LocalizationService, and user_id and device_id are
        // included.
        try
        {
            // This PlayerAuth event is nearly identical to EnterGame other than the inclusion of user_id
            PlayerAuth authEvent = new PlayerAuth
            {
                app_language = PlayerPrefs.GetString(LocalizationService.LOCALE_PREFS_KEY, string.Empty),
                client_build = AppInfo.Version.FullVersionString,
                client_timezone = TimeZone.CurrentTimeZone.StandardName,
                device_os = SystemInfo.operatingSystem,
                device_culture = Application.systemLanguage.ToString(),
                user_id = ServiceProvider.Current.GetService<IAccountService>().PlayerId.ToString(),
                device_id = SystemInfo.deviceUniqueIdentifier,
                idfa = string.Empty,
                device_type = android,
                apple_model = string.Empty,
                android_model = SystemInfo.deviceModel,
                idfv = string.Empty
            };

            Application.RequestAdvertisingIdentifierAsync(
                (string advertisingId, bool trackingEnabled, string error) =>
                {
                    authEvent.android_adid = advertisingId;
                    SendEvent(authEvent);
                }
                );
        }
        catch (Exception ex)
        {
            LogAnalyticsError("PlayerAuthenticated", ex);
        }
    }

    public static void PlayerAuthenticationFailed()
    {
        // A null current locale is sent as an empty string; as with PlayerAuthenticated, sending
        // happens only in the advertising-id callback.
        try
        {
            // This PlayerAuthFail event is nearly identical to EnterGame other than the absence of user_id
            PlayerAuthFail authFail = new PlayerAuthFail
            {
                app_language = LocalizationService.Current.CurrentLocale == null ? string.Empty : LocalizationService.Current.CurrentLocale,
                client_build = AppInfo.Version.FullVersionString,
                client_timezone = TimeZone.CurrentTimeZone.StandardName,
                device_os = SystemInfo.operatingSystem,
                device_culture = Application.systemLanguage.ToString(),
                idfa = string.Empty,
                device_type = android,
                apple_model = string.Empty,
                android_model = SystemInfo.deviceModel,
                idfv = string.Empty
            };

            Application.RequestAdvertisingIdentifierAsync(
                (string advertisingId, bool trackingEnabled, string error) =>
                {
                    authFail.android_adid = advertisingId;
                    SendEvent(authFail);
                }
                );
        }
        catch (Exception ex)
        {
            LogAnalyticsError("PlayerAuthenticationFailed", ex);
        }
    }

    public static void AppLaunch()
    {
        try
        {
            // The locale comes from PlayerPrefs, with an empty string when no locale was stored;
            // the event is sent from the advertising-id callback.
            AppLaunch appLaunch = new AppLaunch
            {
                device_id = SystemInfo.deviceUniqueIdentifier,
                app_language = PlayerPrefs.GetString(LocalizationService.LOCALE_PREFS_KEY, string.Empty),
                client_build = AppInfo.Version.FullVersionString,
                client_timezone = TimeZone.CurrentTimeZone.StandardName,
                device_os = SystemInfo.operatingSystem,
                device_culture = Application.systemLanguage.ToString(),
                push_notifications = false,
                idfa = string.Empty,
                idfv = string.Empty,
                device_type = android,
                apple_model = string.Empty,
                android_model = SystemInfo.deviceModel
            };

            Application.RequestAdvertisingIdentifierAsync(
                (string advertisingId, bool trackingEnabled, string error) =>
                {
                    appLaunch.android_adid = advertisingId;
                    SendEvent(appLaunch);
                }
                );
        }
        catch (Exception ex)
        {
            LogAnalyticsError("AppLaunch", ex);
        }
    }

    public static void GenerateKingdomCode(string code)
    {
        try
        {
            SendEvent(new KingdomCodeGenerate
            {
                KingdomCode_id = code
            });
        }
        catch (Exception ex)
        {
            LogAnalyticsError("KingdomCodeGenerate", ex);
        }
    }

    public static void InputKingdomCode(bool continued, string code, string panel)
    {
        try
        {
            SendEvent(new KingdomCodeInput
            {
                Code_Answer = continued,
                KingdomCode_id = code,
                panel_name = panel
            });
        }
        catch (Exception ex)
        {
            LogAnalyticsError("KingdomCodeInput", ex);
        }
    }

    public static void AccountReset(string panel, bool continued)
    {
        try
        {
            // bound_status is true only when the social account state is Bound at the moment of
            // the reset answer.
            SendEvent(new ResetAccount
            {
                panel_name = panel,
                bound_status = SocialManagerService.Current.BoundState == BindableAccountState.Bound,
                reset_account_answer = continued
            });
        }
        catch(Exception ex)
        {
            LogAnalyticsError("ResetAccount", ex);
        }
    }

    public static void CreatedNewAccount()
    {
        try
        {
            NewAccount newAccount = new NewAccount();
            // previous_user_id is set only when that PlayerPrefs key exists; otherwise it keeps
            // the event's default.
            if(PlayerPrefs.HasKey("previous_user_id"))
            {
                newAccount.previous_user_id = PlayerPrefs.GetString("previous_user_id");
            }
            SendEvent(newAccount);
        }
        catch(Exception ex)
        {
            LogAnalyticsError("NewAccount", ex);
        }
    }

    public static void KingdomCodeDone(string code, string error, bool success)
    {
        try
        {
            KingdomCodeResponse response = new KingdomCodeResponse
            {
                friend_code = code,
                error_code = error,
                code_accepted = success
            };
            SendEvent(response);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("KingdomCodeResponse", ex);
        }
    }

    public static void SendNodeFinderStart(Guid searchId, string condition, float distanceFromHome, string target, int minLevel, int maxLevel)
    {
        try
        {
            NodeFinderStart start = new NodeFinderStart
            {
                search_guid = searchId.ToString(),
                condition = condition,
                distance_from_home = distanceFromHome,
                node_def = target,
                min_level = minLevel,
                max_level = maxLevel
            };
            SendEvent(start);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("NodeFinderStart", ex);
        }
    }

    public static void SendNodeFinderFoundNode(Guid searchId, int level, TimeSpan duration, float distance)
    {
        try
        {
            // Durations are sent as fractional seconds, e.g. 1500 ms becomes 1.5.
            NodeFinderFound found = new NodeFinderFound
            {
                search_guid = searchId.ToString(),
                level = level,
                duration = (float)duration.TotalSeconds,
                distance = distance
            };
            SendEvent(found);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("NodeFinderFound", ex);
        }
    }
    public static void SendNodeFinderEnd(Guid searchId, string condition, TimeSpan duration)
    {
        try
        {
            NodeFinderStop end = new NodeFinderStop
            {
                search_guid = searchId.ToString(),
                condition = condition,
                duration = (float)duration.TotalSeconds
            };
            SendEvent(end);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("NodeFinderStop", ex);
        }
    }

    //send everything and let Gamelog deal with it
    public static void SendProfilerSamples(string type, string patternFilter)
    {
        // patternFilter is split on commas and semicolons, and each trimmed piece becomes a
        // wildcard regex matched against "FullTypeName.RegionName". A lone "*" among the pieces
        // sends every region unfiltered. An empty filter leaves no patterns, so no region passes
        // and nothing is sent. There is no try block, so a null filter string throws to the
        // caller.
        var patternFilters = patternFilter.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(patternString => patternString.Trim());
        bool useAll = patternFilters.Any(patternString => patternString.Equals("*"));
        if(useAll)
        {
            SendProfilerSamples(type);
            return;
        }
        var patterns = patternFilters.Select(pattern => RegexUtils.CreateWildcardRegex(pattern));

        SendProfilerSamples(type, id =>
        {
            string fullyQualifiedId = $"{id.Type.FullName}.{id.Name}";
            return patterns.Any(pattern => pattern.IsMatch(fullyQualifiedId));
        });
    }

    //or we can filter some based on a debugging variable (that we turn on and off), and let gamelog count them properly with sampling
    public static void SendProfilerSamples(string type, Func<ProfileRegionId, bool> filter = null)
    {
        // Returns without sending when no profiler or no performance profiler is registered.
        IProfiler profiler = ServiceProvider.Current.GetService<IProfiler>();
        if(profiler == null)
        {
            return;
        }
        var performanceProfiler = profiler.FindProfilerOfType<IPerformanceProfiler>();
        if(performanceProfiler == null)
        {
            return;
        }
        performanceProfiler.AccessRegions(regions =>
            {
                using(Log.DebugTime("Wrote profiler samples to analytics in {0}"))
                {
                    // Only performance regions that pass the filter are kept, ordered by type name
                    // and then region name; a null filter keeps all of them.
                    var orderedRegions = regions.OfType<IPerformanceProfileRegion>()
                        .Where(performanceProfileRegion => filter == null || filter(performanceProfileRegion.Id))
                        .OrderBy(performanceProfileRegion => performanceProfileRegion.Id.Type.FullName)
                        .ThenBy(performanceProfileRegion => performanceProfileRegion.Id.Name);

                    // One timestamp, user id, session start, connection type and launch type are
                    // captured once and shared by every sample sent from this call.
                    DateTime client_timestamp = DateTime.UtcNow;

                    var userId = ServiceProvider.Current.GetRequiredService<IAccountService>().PlayerId.ToString();
                    var sessionStartTimeMS = ConvertToMillisSinceEpoch(ServiceProvider.Current.GetRequiredService<RoninGame>().SessionStartTime);
                    var connectionType = ServiceProvider.Current.GetRequiredService<IUnityEnvironment>().NetworkReachability;
                    var launchType = ServiceProvider.Current.GetRequiredService<Turbine.Client.ClientBootstrapper>().LaunchType;
                    foreach(IPerformanceProfileRegion region in orderedRegions)
                    {
                        ProfilerSample(userId, sessionStartTimeMS, type, region.Id.Type, region.Id.Name, region.Samples, region.TotalTime, region.MaxTime, connectionType, launchType, client_timestamp);
                    }
                }
            });
    }

    public static void ProfilerSample(string user_id, long sessionStartTime, string type, Type source, string name, int samples, TimeSpan totalTime, TimeSpan maxTime, NetworkReachability networkReachability, Turbine.Client.LaunchType launchType, DateTime? client_timestamp = null)
    {
        try
        {
            // The times are truncated to whole milliseconds. The connection and launch types are
            // cast between enums by numeric value, so their members must keep matching values.
            ProfilerSample profSample = new ProfilerSample
            {
                user_id = user_id,
                client_timestamp = ConvertToMillisSinceEpoch(client_timestamp.HasValue ? client_timestamp.Value : DateTime.UtcNow),
                session_start_time = sessionStartTime,
                type = type,
                source = source.FullName,
                name = name,
                samples = samples,
                total_time = (long) totalTime.TotalMilliseconds,
                max_time = (long) maxTime.TotalMilliseconds,
                connection_type = (ConnectionType)networkReachability,
                launch_type = (GameClient.LaunchType)launchType
            };

            SendEvent(profSample);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("ProfilerSample", ex);
        }
    }

    #endregion

    /// <summary>
    /// True by default, so SendProfilerData sends one report rather than one event per region until
    /// this is switched off.
    /// </summary>
    private static bool sendProfilerDataAsReport = true;

    public static bool SendProfilerDataAsReport
    {
        get { return sendProfilerDataAsReport; }
        set { sendProfilerDataAsReport = value; }
    }

    public static void SendProfilerData(string type, string patternFilter)
    {
        if (SendProfilerDataAsReport)
        {
            SendProfilerReport(type, patternFilter);
        }
        else
        {
            SendProfilerSamples(type, patternFilter);
        }
    }

    public static void SendProfilerReport(string type, string patternFilter)
    {

        // Parses the filter the same way as SendProfilerSamples, but a "*" piece leads to a single
        // unfiltered report.
        var patternFilters = patternFilter.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(patternString => patternString.Trim());
        bool useAll = patternFilters.Any(patternString => patternString.Equals("*"));
        if(useAll)
        {
            SendProfilerReport(type);
            return;
        }
        var patterns = patternFilters.Select(pattern => RegexUtils.CreateWildcardRegex(pattern));

        SendProfilerReport(type, id =>
            {
                string fullyQualifiedId = $"{id.Type.FullName}.{id.Name}";
                return patterns.Any(pattern => pattern.IsMatch(fullyQualifiedId));
            });
    }

    public static void SendProfilerReport(string type, Func<ProfileRegionId, bool> filter = null)
    {
        IProfiler profiler = ServiceProvider.Current.GetService<IProfiler>();
        if (profiler == null)
        {
            return;
        }
        var performanceProfiler = profiler.FindProfilerOfType<IPerformanceProfiler>();
        if (performanceProfiler == null)
        {
            return;
        }
        // Unlike the sample variant, all matching regions go into one ProfilerReport event.
        performanceProfiler.AccessRegions(regions =>
            {
                using (Log.DebugTime("Wrote profiler report to analytics in {0}"))
                {
                    var orderedRegions = regions.OfType<IPerformanceProfileRegion>()
                        .Where(performanceProfileRegion => filter == null || filter(performanceProfileRegion.Id))
                        .OrderBy(performanceProfileRegion => performanceProfileRegion.Id.Type.FullName)
                        .ThenBy(performanceProfileRegion => performanceProfileRegion.Id.Name);

                    DateTime client_timestamp = DateTime.UtcNow;

                    var userId = ServiceProvider.Current.GetRequiredService<IAccountService>().PlayerId.ToString();
                    var sessionStartTimeMS = ConvertToMillisSinceEpoch(ServiceProvider.Current.GetRequiredService<RoninGame>().SessionStartTime);
                    var connectionType = ServiceProvider.Current.GetRequiredService<IUnityEnvironment>().NetworkReachability;
                    var launchType = ServiceProvider.Current.GetRequiredService<Turbine.Client.ClientBootstrapper>().LaunchType;

                    // orderedRegions is a lazy query; it is only evaluated by ToList inside
                    // ProfilerReport, which runs while still inside the AccessRegions callback.
                    ProfilerReport(userId, sessionStartTimeMS, connectionType, launchType, type, orderedRegions, client_timestamp);
                }
            });
    }

    public static void ProfilerReport(string user_id, long sessionStartTime, NetworkReachability networkReachability, Turbine.Client.LaunchType launchType, string type, IEnumerable<IPerformanceProfileRegion> profileSamples, DateTime? client_timestamp = null)
    {
        try
        {
            // Each region becomes one entry with its times truncated to whole milliseconds; a null
            // timestamp means now.
            ProfilerReport profReport = new ProfilerReport
            {
                user_id = user_id,
                client_timestamp = ConvertToMillisSinceEpoch(client_timestamp.HasValue ? client_timestamp.Value : DateTime.UtcNow),
                session_start_time = sessionStartTime,
                connection_type = (ConnectionType)networkReachability,
                launch_type = (GameClient.LaunchType)launchType,
                type = type,
                entries = profileSamples.Select(ps => new ProfilerReportEntry
                {
                    source = ps.Id.Type.FullName,
                    name = ps.Id.Name,
                    samples = ps.Samples,
                    total_time = (long)ps.TotalTime.TotalMilliseconds,
                    max_time = (long) ps.MaxTime.TotalMilliseconds
                }).ToList()
            };

            SendEvent(profReport);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("ProfilerReport", ex);
        }
    }

    private static void LogAnalyticsError(string eventName, Exception ex)
    {
        // The event name passed in is a label and does not always match the method, e.g.
        // CreateRally logs as "RallyCreate".
        Log.Error("Failed to send Analytic Event: {0}\n{1}", eventName, ex);
    }

    #region Speedups, quests, avatar, store

    /// <summary>
    /// A speedup used on a timer (building, research, training, crafting): the target, the item
    /// and how much it moved the target's finish time, read from the target's inventory item
    /// before the request and from the response.
    /// </summary>
    public static void Speedup(long speedupTargetID, DataID speedupTargetDID, DataID itemDID, long quantity, InventoryResponse inventoryResponse, InventoryItem preRequestItem)
    {
        try
        {
            // The target's timer before the request is compared with its timer in the response.
            // net_time_accelerated is the old finish minus the new finish in whole seconds, so
            // moving the finish 30 minutes earlier gives 1800. A missing item or timer on either
            // side leaves the dependent fields at 0.
            InventoryItem postRequestItem = inventoryResponse != null ? inventoryResponse.GetInventoryItem(speedupTargetID) : null;
            InProgress before = preRequestItem != null ? preRequestItem.in_progress : null;
            InProgress after = postRequestItem != null ? postRequestItem.in_progress : null;

            // speedup_type carries the target's def name, the same text as speedup_target_defname.
            SpeedUpUsed speedUp = new SpeedUpUsed
            {
                speedup_target_iid = speedupTargetID,
                speedup_target_defname = speedupTargetDID.Name,
                speedup_item_defname = itemDID.Name,
                speedup_type = speedupTargetDID.Name,
                quantity_used = quantity,
                target_start_time = before != null ? ConvertToMillisSinceEpoch(before.start_time) : 0,
                new_finish_time = after != null ? ConvertToMillisSinceEpoch(after.finish_time) : 0,
                net_time_accelerated = (before != null && after != null) ? (long)(before.finish_time - after.finish_time).TotalSeconds : 0
            };

            SendEvent(speedUp);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("Speedup", ex);
        }
    }

    /// <summary>
    /// A speedup used on the healing of troops; the target is the healing transaction.
    /// </summary>
    public static void SpeedupHealing(Guid healingTransactionID, DataID itemDID, long quantity, HealingResponse healingResponse)
    {
        try
        {
            // The target id is 0 and the def name field carries the healing transaction id; the
            // times come from the healing response and net_time_accelerated is always 0.
            SpeedUpUsed speedUp = new SpeedUpUsed
            {
                speedup_target_iid = 0,
                speedup_target_defname = healingTransactionID.ToString(),
                speedup_item_defname = itemDID.Name,
                speedup_type = "healing",
                quantity_used = quantity,
                target_start_time = ConvertToMillisSinceEpoch(healingResponse.StartTime),
                new_finish_time = ConvertToMillisSinceEpoch(healingResponse.FinishTime),
                net_time_accelerated = 0
            };

            SendEvent(speedUp);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("SpeedupHealing", ex);
        }
    }

    /// <summary>
    /// A quest's reward claimed, with the rewards it gave and where the player claimed it.
    /// </summary>
    public static void ClaimQuest(QuestModelEntry entry, string claimLocation, bool recommended)
    {
        try
        {
            // Quest name and type are empty when the entry has no static quest data.
            CollectQuest collectQuest = new CollectQuest
            {
                quest_id = entry.QuestDID.Name,
                quest_name = entry.QuestData != null ? entry.QuestData.Name : string.Empty,
                quest_type = entry.QuestData != null ? entry.QuestData.Category.Name : string.Empty,
                recommended = recommended,
                claim_location = claimLocation,
                reward_xp = new Dictionary<string, long>(),
                reward_currency = new Dictionary<string, long>(),
                reward_item = new Dictionary<string, long>()
            };
            // Reward maps are keyed by static def names and filled with the indexer, so a repeated
            // reward keeps its last quantity.
            foreach (RewardXP xp in entry.QuestRewardXPs)
            {
                collectQuest.reward_xp[xp.ExperienceStaticData.DID.Name] = xp.Quantity;
            }
            foreach (RewardCurrency currency in entry.QuestRewardCurrencies)
            {
                collectQuest.reward_currency[currency.ItemStaticData.DID.Name] = currency.Quantity;
            }
            foreach (RewardItem item in entry.QuestRewardItems)
            {
                collectQuest.reward_item[item.ItemStaticData.DID.Name] = item.Quantity;
            }

            SendEvent(collectQuest);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("ClaimQuest", ex);
        }
    }

    /// <summary>
    /// The player's avatar changed, paid with items or, when getAndUse, with gold.
    /// </summary>
    public static void AvatarChanged(Avatar oldAvatar, Avatar newAvatar, bool getAndUse, List<DataID> costItems, List<DataID> paidItems, long goldCost, long goldPaid)
    {
        try
        {
            // Each cost and paid item counts as 1; ToDictionary throws when the same DataID is
            // listed twice. The gold amounts are narrowed to int without a range check.
            global::GameClient.AvatarChanged avatarChanged = new global::GameClient.AvatarChanged
            {
                old_avatar = oldAvatar != null ? oldAvatar.DID.Name : string.Empty,
                new_avatar = newAvatar != null ? newAvatar.DID.Name : string.Empty,
                get_and_use = getAndUse,
                cost_items = costItems.ToDictionary(did => did.Name, did => 1),
                paid_items = paidItems.ToDictionary(did => did.Name, did => 1),
                cost_curr_gold = (int)goldCost,
                paid_curr_gold = (int)goldPaid
            };

            SendEvent(avatarChanged);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("AvatarChanged", ex);
        }
    }

    /// <summary>
    /// An item bought in the in-game store, put in the inventory or used at once.
    /// </summary>
    public static void BuyItem(StoreItemEntry item, long quantity, bool autoConsume, BuyItemType buyItemType)
    {
        try
        {
            // The gold cost is the listed price times the quantity, e.g. 50 times 3 gives 150; the
            // item id is 0 and no gains are reported.
            BuyStoreItem buyStoreItem = new BuyStoreItem(
                item_iid: 0,
                item_defname: item.Item.Name,
                tab_type: buyItemType.ToString(),
                count_of_item: quantity,
                cost_curr_gold: item.GoldCost * quantity,
                get_and_use: autoConsume);
            buyStoreItem.currency_items_gained = new Dictionary<string, long>();

            SendEvent(buyStoreItem);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("BuyItem", ex);
        }
    }

    /// <summary>
    /// A step of the FTUE funnel reached, within the FTUE sequence the player runs.
    /// </summary>
    public static void FTUEAnalyticStage(string key)
    {
        try
        {
            // The script id is empty when no FTUE sequence is running.
            FTUESequence sequence = global::FTUEModel.Current.CurrentSequence;
            GenericFunnelEvent funnelEvent = new GenericFunnelEvent
            {
                ftue_script_id = sequence != null ? sequence.DID.Name : string.Empty,
                funnel_step = key
            };

            SendEvent(funnelEvent);
        }
        catch (Exception ex)
        {
            LogAnalyticsError("FTUEAnalyticStage", ex);
        }
    }

    /// <summary>
    /// Builds the event of troops (or traps) put into training, with the building, the unit, the
    /// count against the building's capacity, the training boosts and the costs; the matching
    /// Finalize call adds the times from the response. Returns null on failure.
    /// </summary>
    public static TroopTrapTrainingStart PrepareTroopTrapTrainingEvent(BuildingModelEntry building, ICombatUnit unit, int count, int capacity, List<ItemQuantity> costs, long paidGold = 0)
    {
        try
        {
            // Traps and troops differ in their trained type and in which speed property feeds the
            // boosts.
            bool isTrap = unit.CombatClass == CombatClass.Trap;
            TroopTrapTrainingStart trainingEvent = new TroopTrapTrainingStart
            {
                building_iid = building.IID,
                building_def = building.BuildingDID.Name,
                building_level = building.Level,
                trained_defname = unit.DID.Name,
                trained_type = isTrap ? TrainedType.traps : TrainedType.troops,
                trained_level = unit.Tier,
                trained_total = count,
                total_training_capacity = capacity,
                held_trooptraps = new Dictionary<string, int>()
            };

            Dictionary<string, float> boosts = new Dictionary<string, float>();
            // Only the entry for the speed property itself becomes buff_training_time, or 0 when
            // it is absent; the driver entries collected into the map are discarded.
            AddBoosts(isTrap ? ReservedDataID.Driven_TrapSpeed : ReservedDataID.Driven_TrainingSpeed, boosts);
            float boost;
            trainingEvent.buff_training_time = boosts.TryGetValue((isTrap ? ReservedDataID.Driven_TrapSpeed : ReservedDataID.Driven_TrainingSpeed).Name, out boost) ? boost : 0f;

            // Costs are multiplied by the unit count, e.g. 200 food per unit for 50 units gives
            // 10000, and paidGold is added to paid_curr_paidgold when positive.
            FindCosts(trainingEvent, costs, count, paidGold);

            return trainingEvent;
        }
        catch (Exception ex)
        {
            LogAnalyticsError("PrepareTroopTrapTrainingEvent", ex);
            return null;
        }
    }

    #endregion

}
