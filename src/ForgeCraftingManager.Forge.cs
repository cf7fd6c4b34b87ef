/*
 * Submits a forge request for the current recipe and slotted items, then handles the reply.
 * ForgingHelper.ForgeGearClientSubmit gets forgePromise, and the handlers on that promise run on
 * the Unity task scheduler. When an inventory response arrives, the cache and buttons are
 * refreshed. The instant path then asks CraftingService to finish the crafted item for
 * InstantCost, while the normal path shows a start notice, finalizes analytics and schedules a
 * local push. The promise returned to the command succeeds once that handler has run. On failure,
 * the top panel is popped and the returned promise fails.
 */
using UnityEngine;
using Turbine;
using Turbine.Unity;
using Turbine.Unity.Bindings;
using System;
using Turbine.ComponentModel;
using Turbine.Collections;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using GameClient;
using GameClient.PushNotifications;
using GameShared;
using Turbine.Logging;

using CraftingServiceClient;

    public partial class ForgeCraftingManager
    {
        #region Forge
        private IPromise Forge(bool isInstant)
        {
            // returnPromise settles when the forge request completes; the sync below runs only while it is pending.
            Deferred returnPromise = new Deferred();
            CraftingService craftingService = ServiceProvider.Current.GetRequiredService<CraftingService>();
            IUnityTaskScheduler unityTaskScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
            Deferred<InventoryResponse> forgePromise = new Deferred<InventoryResponse>();

            
            long forgeBuildingID = ForgingHelper.ForgeBuildingID();
            // The analytics event is built before submitting, from the slot materials and modified
            // steel cost as they stand now. The gold amount is recorded only for instant forges
            // and is 0 otherwise.
            CraftGearStart craftingStartEvent = AnalyticEventUtils.PrepareCraftGearEvent(RecipeEntry.RecipeData, RecipeEntry, forgeBuildingID, EquipmentSlot,
                ForgingHelper.MaterialQualities(MaterialSlots), ForgingHelper.MaterialQuantities(MaterialSlots), SteelNeeded, isInstant ? (int)InstantCost : 0);
                
            // Running on the Unity scheduler keeps the cache updates, dialogs and command
            // refreshes on the main thread.
            forgePromise.Promise.Then(unityTaskScheduler, inventoryResponse =>
            {
                InventoryCache inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                // The cache must be updated first, so the crafting bag read below holds the newly
                // forged item and UpdateButtons sees a non-empty bag.
                inventoryCache.UpdateInventory(inventoryResponse);
                UpdateButtons();
                    
                if (isInstant)
                {                
                    // The first item in the crafting bag is taken as the one to finish early.
                    System.Collections.ObjectModel.ReadOnlyCollection<InventoryItem> items = inventoryCache.GetItems(ReservedDataID.CraftingBag);
                    
                    // Pays InstantCost gold to finish the item at once. The second inventory
                    // response is applied only after the notice and analytics.
                    craftingService.FinishDeferred(items[0].id, InstantCost)
                        .Then(unityTaskScheduler, inventoryResponse2 =>
                        {
                            UpdateButtons();
                            
                            DialogUtils.CreateCookie(
                                    LocalizationService.Current.Get("EQUIPMENT_FORGE_FORGINGNOTIFICATION_TITLE", true),
                                    string.Format(
                                        LocalizationService.Current.Get("EQUIPMENT_FORGE_INSTANT", true),
                                        LocalizationService.Current.Get(RecipeEntry.ItemData.Name, true)),
                                    DialogUtils.CookieType.MED);

                            try
                            {
                                // Time is the modifier-scaled duration, the same value converted
                                // to gold by SecondsToGold, multiplied by 1000 here.
                                AnalyticEventUtils.FinalizeInstantCraftGearEvent(craftingStartEvent, Time * 1000);
                            }
                            catch (System.Exception ex)
                            {
                                // Analytics failures are logged only, so they cannot stop the
                                // inventory update that follows.
                                Log.Error("Failed to finalize instant craft gear event [{0}], Error: [{1}]", craftingStartEvent, ex);
                            }            
                            
                            inventoryCache.UpdateInventory(inventoryResponse2);
                        })
                        .Catch(ex =>
                        {
                            CommonErrorHandler.Handle(ex);
                        });
                }
                else
                {
                    DialogUtils.CreateCookie(
                            LocalizationService.Current.Get("EQUIPMENT_FORGE_FORGINGNOTIFICATION_TITLE", true),
                            string.Format(
                                LocalizationService.Current.Get("EQUIPMENT_FORGE_START", true),
                                LocalizationService.Current.Get(RecipeEntry.ItemData.Name, true)),
                            DialogUtils.CookieType.MED);
                        
                    try
                    {
                        System.Collections.ObjectModel.ReadOnlyCollection<InventoryItem> items = inventoryCache.GetItems(ReservedDataID.CraftingBag);
                        // The normal-forge event is finalized with the response and the id of the
                        // first crafting-bag item.
                        AnalyticEventUtils.FinalizeCraftGearEvent(craftingStartEvent, inventoryResponse, items[0].id);
                    } 
                    catch (System.Exception ex)
                    {
                        Log.Error("Failed to finalize craft gear event [{0}], Error: [{1}]", craftingStartEvent, ex);
                    }
                        
                    // Scheduling runs only where local notifications are supported, and a
                    // scheduling error is logged rather than failing the forge.
                    if (NotificationService.Current.IsSupported)
                    {
                        try
                        {
                            NotificationService.Current.LocalCoordinator.Schedule(new BuildingCraftingPushNotification(forgeBuildingID)); 
                        } 
                        catch (Exception ex)
                        {
                            Log.Error("Failed to schedule local push notification, Error: [{0}]", ex);
                        }
                    }
                }

               
                returnPromise.Succeed();
            }).Catch(ex =>
            {
                // On a failed request, the top panel is closed before the failure is passed on to
                // the caller.
                ServiceProvider.Current.GetRequiredService<PanelViewService>()
                    .PanelViewStack.PopPanel();
                returnPromise.Fail(ex);
            });
            
            // The submit's return value becomes the equipment slot's slotted state.
            equipmentSlot.IsSlotted = ForgingHelper.ForgeGearClientSubmit(FocusRecipeData, MaterialSlots, EquipmentSlot.EquipmentEntry, forgePromise);
            
            // The sync runs only if the returned promise has not already settled through the
            // handlers above.
            if (returnPromise.Promise.State == PromiseState.Pending)
            {
                ForgingHelper.ForgeGearSync();
            }
            
            return returnPromise.Promise;
        }
        #endregion
    }
