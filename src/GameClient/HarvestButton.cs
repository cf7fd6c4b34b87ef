/*
 * Harvests the currently selected building when pressed. Presses within three seconds of the last
 * accepted one are ignored, unless the previous harvest has already completed.
 */
using System;
using UnityEngine;
using Turbine;
using Turbine.Threading.Deferrable;

namespace GameClient
{
    class HarvestButton : MonoBehaviour
    {
        DateTime harvestInitiatedTime = DateTime.MinValue;
        TimeSpan minTimeBetweenHarvests = TimeSpan.FromSeconds(3);


        public void HarvestSelectedBuilding()
        {
            var currentTime = DateTime.UtcNow;
            // With harvestInitiatedTime at MinValue the difference is huge, so the first press
            // always passes.
            if (currentTime - harvestInitiatedTime < minTimeBetweenHarvests)
            {
                return;
            }
            harvestInitiatedTime = currentTime; 
            var buildingSelectionService = Turbine.ServiceProvider.Current.GetRequiredService<BuildingSelectionService>();
            var building = buildingSelectionService.SelectedBuilding;
            var promise = HarvestUtils.Harvest(building, null);
            promise.Then(delegate() {

                // Resetting to MinValue lets the next press through at once after this harvest
                // resolves.
                harvestInitiatedTime = DateTime.MinValue;
            });
        }
    }
}
