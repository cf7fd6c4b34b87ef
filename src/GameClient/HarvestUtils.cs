using System;
using GameShared;
using Turbine;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using UnityEngine;
using HarvestServiceClient;
using GameClient.PushNotifications;

namespace GameClient
{
	/// <summary>
	/// Collects a building's produced currency through the harvest service, then plays the
	/// fly-to-wallet particles, refreshes the inventory cache and schedules the building-full
	/// notification.
	/// </summary>
	public static class HarvestUtils
	{
		/// <summary>
		/// Harvest the building specified by the set BuildingID.
		/// </summary>
		public static IPromise Harvest(BuildingModelEntry buildingEntry, Action callback = null)
		{
			// There's already a request going, so return that
			if (buildingEntry.GatheringPromise != null)
			{
				// Repeated taps while a request is in flight share one promise, so the building is
				// harvested once per request.
				return buildingEntry.GatheringPromise;
			}

			// The amount is computed on the client from static data, level and last use, and
			// drives both the skip check and the particle count.
			long incomeTotal = HarvestCalculator.CalculateHarvestAmount(buildingEntry.BuildingStaticData, buildingEntry.Level, buildingEntry.LastUse);

			//If we got zero resources there is no reason to show particles or call the service.
			if (incomeTotal <= 0)
			{
				// The callback still runs on the zero path, so callers can rely on it firing once
				// whether or not a request is made.
				if(callback != null)
					callback();
				return Promise.Success;
			}


			// Create a new request
			var taskScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
			var harvestService = ServiceProvider.Current.GetRequiredService<HarvestService>();
			// GatheringPromise is set here and never cleared in this method, so the guard above
			// returns this same promise on every later call.
			buildingEntry.GatheringPromise = harvestService.HarvestDeferred(buildingEntry.IID)
				.Then(taskScheduler, inventoryResponse =>
					{
						// Grab the DataID from building's CurrencyTypeProduced property
						DataID currencyType = buildingEntry.BuildingStaticData.CurrencyTypeProduced;

						// Get the corresponding CurrencyModelEntry
						CurrencyModelEntry currencyEntry = ServiceProvider.Current.GetRequiredService<CurrencyModel>().GetOrCreateCurrencyEntry(currencyType);

						// Fire particles at the wallet UI (using real particles, not Unity ones)
						GameObject harvestPrefab = currencyEntry.CollectionPrefab;

						// Calculate the position of the "fly" from
						Vector3 buildingPos = buildingEntry.GameObject.transform.position;

						// The building's world position goes to screen space through the game
						// camera, then back to world space through the UI canvas camera, so
						// particles start over the building on the UI layer.
						buildingPos = CameraCollectionService.Current.GetActiveCamera<GameCameraDirector>().ActiveCamera.WorldToScreenPoint(buildingPos);

						// Gets the camera on the canvas that will be animating the building 
						Camera toWorldCamera = CurrencyParticleSpawner.Instance.gameObject.GetComponentInParent<Canvas>().worldCamera;

						// Convert the Screen Space (of the main camera) into World Space (UI Particle Space)
						buildingPos = toWorldCamera.ScreenToWorldPoint(buildingPos);

						// Change the z axis so the particles don't fly behind UI elements
						buildingPos.z = 20.0f;

						// Do our fancy schamny particle effect
						CurrencyParticleSpawner.Instance.FireParticles(
							buildingPos,
							incomeTotal,
							harvestPrefab,
							currencyType);

						// Send the analytic event
						AnalyticEventUtils.Harvest(buildingEntry, inventoryResponse);

						// Update the inventory cache 
						var inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
						// The inventory update fires InventoryUpdated, which CurrencyModel uses to
						// set the wallet quantity; the particles fired above use that to hold back
						// the displayed amount.
						inventoryCache.UpdateInventory(inventoryResponse, GameShared.InventoryUpdateType.None);

                        // Notify the player when this building is full again
                        if (NotificationService.Current.IsSupported)
                        {
                            // A failure to schedule the notification is logged and swallowed, so
                            // the callback below still runs and the harvest is not reported as
                            // failed.
                            try
                            {
                                NotificationService.Current.LocalCoordinator.ScheduleComparingAlertDateOfType<BuildingHarvestPushNotification>(
                                    new BuildingHarvestPushNotification(buildingEntry.IID), false);
                            }
                            catch (Exception e)
                            {

                                LogManager.GetLogger(nameof(HarvestUtils)).Error(
                                    "Failed to schedule local push notification, Error: [{0}]", e);

                            }


                        }
                        
                        // having gotten this far, invoke the callback
                        if(callback != null)
							callback();

					}
				)
				// Log and handle any failure
				.Catch((exc) =>
				{
					// Failures are logged and handed to the common error handler, and the callback
					// still runs so callers never wait forever.
					LogManager.GetLogger(nameof(HarvestUtils)).Error("Failed to harvest building [{0}]! \n{1}", buildingEntry.IID, exc);
					CommonErrorHandler.Handle(exc);
					if(callback != null)
						callback();
				});

			// Return the promise
			return buildingEntry.GatheringPromise;
		}
	}
}
