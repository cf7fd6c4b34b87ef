using System.Collections.Generic;
using CraftingServiceClient;
using GameClient;
using GameShared;
using Turbine;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

/// <summary>
/// Sends the forge screen's gear craft to the crafting service: the recipe, the player's forge,
/// the slotted materials and the slotted equipment.
/// </summary>
public static class ForgingHelper
{
    /// <summary>
    /// The player's forge: the highest-level forge building; 0 before one is built (the model has no entry for it).
    /// </summary>
    public static long ForgeBuildingID()
    {
        GameClient.BuildingModelEntry forge = ServiceProvider.Current.GetRequiredService<BuildingModel>().GetHighestLevelModelEntryForBuildingDID(ReservedDataID.ForgeBuilding);
        return forge != null ? forge.IID : 0L;
    }

    /// <summary>
    /// Submits the craft; the service's answer completes the given deferred. The slotted equipment
    /// goes into the craft, so the slot no longer holds it: the result is always false.
    /// </summary>
    public static bool ForgeGearClientSubmit(Recipe recipe, ForgeCraftingMaterialSlot[] materialSlots, EquipmentModelEntry equipment, Deferred<InventoryResponse> result)
    {
        Dictionary<DataID, int> materials = new Dictionary<DataID, int>();
        if (materialSlots != null)
        {
            foreach (ForgeCraftingMaterialSlot slot in materialSlots)
            {
                if (slot != null && slot.IsSlotted && slot.MaterialData != null)
                {
                    materials[slot.MaterialData.DID] = (int)slot.Quantity;
                }
            }
        }

        ServiceProvider.Current.GetRequiredService<CraftingService>()
            .CraftItemDeferred(recipe.DID, ForgeBuildingID(), equipment != null ? equipment.ID : 0L, materials)
            .Then(inventoryResponse => result.Succeed(inventoryResponse))
            .Catch(exception => result.Fail(exception));

        return false;
    }

    /// <summary>
    /// Re-reads the crafting materials from the crafting service into the inventory cache, so the
    /// forge shows what the submitted craft used.
    /// </summary>
    public static void ForgeGearSync()
    {
        IUnityTaskScheduler unityTaskScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
        InventoryCache inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
        ServiceProvider.Current.GetRequiredService<CraftingService>()
            .GetMaterialsDeferred()
            .Then(unityTaskScheduler, inventoryResponse => inventoryCache.UpdateInventory(inventoryResponse));
    }

    /// <summary>
    /// Quality of each slotted material, by material name, for the craft analytics event.
    /// </summary>
    public static Dictionary<string, long> MaterialQualities(ForgeCraftingMaterialSlot[] materialSlots)
    {
        Dictionary<string, long> qualities = new Dictionary<string, long>();
        if (materialSlots != null)
        {
            foreach (ForgeCraftingMaterialSlot slot in materialSlots)
            {
                if (slot != null && slot.IsSlotted && slot.MaterialData != null)
                {
                    qualities[slot.MaterialData.Name] = slot.Quality;
                }
            }
        }
        return qualities;
    }

    /// <summary>
    /// Count of each slotted material, by material name, for the craft analytics event.
    /// </summary>
    public static Dictionary<string, long> MaterialQuantities(ForgeCraftingMaterialSlot[] materialSlots)
    {
        Dictionary<string, long> quantities = new Dictionary<string, long>();
        if (materialSlots != null)
        {
            foreach (ForgeCraftingMaterialSlot slot in materialSlots)
            {
                if (slot != null && slot.IsSlotted && slot.MaterialData != null)
                {
                    quantities[slot.MaterialData.Name] = slot.Quantity;
                }
            }
        }
        return quantities;
    }
}
