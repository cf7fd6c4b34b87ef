/*
 * Client-side state for troop healing, kept in sync with the healing and troop services. Server
 * responses enter through UpdateFromCache, which fills the start and finish times, the transaction
 * id and the healing troops and turns IsHealing on or off. Every Unity scheduler tick, Update
 * recomputes SecondsRemaining from FinishTimeUtc while healing is active. Once the countdown
 * passes -1, FinishHealing clears IsHealing, fetches troops, queues a healing notification and
 * refreshes the inventory. Service calls run their continuations on the Unity task scheduler, and
 * any failure is logged and passed to CommonErrorHandler.
 */
using System;
using System.Collections.Generic;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Mgp.Accounts;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using GameClient;
using TroopServiceClient;
using GameShared;
using HealingServiceClient;

namespace GameClient
{
[Service]
public class HealingModel : NotificationObject
{
	private Turbine.Logging.ILogger Log;
	
	public HealingModel()
	{
		Log = Turbine.Logging.LogManager.GetLogger<HealingModel>();
		// Update is hooked to the scheduler here, so the countdown runs on every tick for as long
		// as this instance exists.
		ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>().Update += Update;
	}
	
	public static HealingModel Current
    {
        get
        {
            return ServiceProvider.Current.GetRequiredService<HealingModel>();
        }
	}
	
    public static string HealingCompleteParticleAssetname = "city_building_healing_rays_out.prefab";

    public event Action WoundedTroopsUpdated;
    
    public Turbine.Threading.Deferrable.IPromise GetHealingInfoDeferred()
	{        
        // The continuation runs on the Unity scheduler so that UpdateFromCache can raise property
        // and WoundedTroopsUpdated notifications on the main thread; callers get the chained
        // promise, not the raw service one.
        IPromise result = ServiceProvider.Current.GetRequiredService<HealingService>().GetInfoDeferred().Then(ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>(),
            healingResponse =>
            {
				UpdateFromCache(healingResponse);
				return;             
            }).Catch( exc => 
            {
                Log.Error("GetHealing failed. Error = [{0}]", exc);
                CommonErrorHandler.Handle(exc);
            });
        
        return result;
    }

	private ICommand cancelHealingCommand;
	public ICommand CancelHealingCommand
	{
		get
		{
			if (cancelHealingCommand == null)
			{
				// Created lazily and reused, and the command argument is ignored.
				cancelHealingCommand = new RelayCommand(arg => CancelHealingDeferred());
			}
			return cancelHealingCommand;
		}
	}
	
    public Turbine.Threading.Deferrable.IPromise CancelHealingDeferred()
    {        
        IPromise result = ServiceProvider.Current.GetRequiredService<HealingService>().CancelDeferred().Then(ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>(),
            inventoryResponse =>
            {
				InventoryCache inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
				inventoryCache.UpdateInventory(inventoryResponse, InventoryUpdateType.Cancelled);

				float gemRefund = StaticDataProvider.Get<GameConstantTable>().Get((long)ReservedDataID.GameConstantCancelHealingRefund).Value;
				// This must run before UpdateFromCache(null): clearing IsHealing resets
				// SecondsRemaining to 0, so a later call would report no remaining time.
				global::AnalyticEventUtils.TimerCanceled(HealingTransactionID.ToString(), DataID.Invalid, CanceledType.healing, (int)SecondsRemaining, gemRefund);
				
				UpdateFromCache(null);
            }).Catch( exc => 
            {
                Log.Error("CancelHealing failed. Error = [{0}]", exc);                                
                CommonErrorHandler.Handle(exc);
            });
        
        return result;
    }
        
    
    private bool isHealing;
    public bool IsHealing
    {
		get
		{
			return isHealing;
		}
        set
        {
            // The earlier value is captured first because SetProperty overwrites the field, and
            // only a true-to-false change triggers the completion work below.
            bool wasHealing = IsHealing;
            SetProperty(ref isHealing, value);
			//This is only true to false check that happens when the healing times out
			//causing the client to wait for the server to update, rather than update before the server
			if (wasHealing && !IsHealing)
			{
				// Setting this to 0 stays above the -1 threshold, so it cannot re-enter
				// FinishHealing.
				SecondsRemaining = 0;
				
				NotifyList<BuildingModelEntry> medicTentBuildings = BuildingModel.Current.GetBuildingEntriesForDID(ReservedDataID.MedicTent);
				foreach (BuildingModelEntry medicTent in medicTentBuildings)
				{
					if (!medicTent.IsUpgrading)
					{
						// Tents that are upgrading are skipped and get no healing-complete
						// particles.
						medicTent.CreateParticles(HealingCompleteParticleAssetname);
					}
				}
			}
        }
	}
	
    private DateTime startTimeUtc;
    public DateTime StartTimeUtc
    {
        get
        {
            return startTimeUtc;
        }
        set
        {
            SetProperty(ref startTimeUtc, value);
        }
    }

	
    private DateTime finishTimeUtc;
    public DateTime FinishTimeUtc
    {
        get
        {
            return finishTimeUtc;
        }
        set
        {
            SetProperty(ref finishTimeUtc, value);
        }
    }
	
	
	
    private Guid healingTransactionID;
    public Guid HealingTransactionID
    {
        get
        {
            return healingTransactionID;
        }
        set
        {
            SetProperty(ref healingTransactionID, value);
        }
    }
	
	
	
	private Dictionary<DataID, int> healingTroops = new Dictionary<DataID, int>();
	public Dictionary<DataID, int> HealingTroops
    {
        get
        {            
            return healingTroops;
        }
    }
	
	private float secondsRemaining;
	
    public float SecondsRemaining
    {
        get
        {
            return secondsRemaining;
        }
        set
        {
            SetProperty(ref secondsRemaining, value);
            // The threshold is -1, not 0, so healing ends about one second after FinishTimeUtc.
            // For example, 1.5 s past the finish time gives -1.5 and finishes, while 0.5 s past
            // gives -0.5 and keeps waiting.
            if (SecondsRemaining <= -1)
            {
                FinishHealing();
            }
        }
    }
	
    private void FinishHealing()
    {
        // IsHealing is cleared first so that later ticks in Update stop recomputing the countdown
        // while the troop request is pending.
        IsHealing = false;
		IUnityTaskScheduler scheduler = ServiceProvider.Current.GetService<IUnityTaskScheduler>();
		ServiceProvider.Current.GetService<TroopService>().GetTroopsDeferred().Then(scheduler,
            invResponse =>
            {
				// The notification receives the healingTroops dictionary as it stands when the
				// troop response arrives.
				PanelViewService.Current.NotificationQueue.EnqueueNotificationModel(new global::HealingNotificationModel(this.healingTroops));
				
				InventoryCache inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                inventoryCache.UpdateInventory(invResponse, InventoryUpdateType.Healed);
            }).Catch( exc => 
            {
                Log.Error("GetTroops failed. Error = [{0}]", exc);
                CommonErrorHandler.Handle(exc);
            });
    }
	
	/// <summary>
	/// A null response means no healing is active: the troop list is cleared and IsHealing goes
	/// false, which also plays the completion particles if healing had been on.
	/// </summary>
	public void UpdateFromCache(HealingResponse healResponse)
	{
		if (healResponse != null) {
			this.StartTimeUtc = healResponse.StartTime;
			this.FinishTimeUtc = healResponse.FinishTime;
			this.HealingTransactionID = healResponse.HealingTransactionID;
			Guid playerId = ServiceProvider.Current.GetRequiredService<IAccountService>().PlayerId.Value;
			// The dictionary is rebuilt from the current player's "healing" bag. Because Add is
			// used, each item definition must appear only once in that bag, or an exception is
			// thrown.
			healingTroops.Clear();
			List<InventoryItem> bag = healResponse.InventoryResult.GetBag(playerId, "healing");
			if (bag != null)
			{
			    foreach (InventoryItem item in bag)
			    {
			        healingTroops.Add(DataIDService.Current.GetDataIDByID(item.item_def), (int)item.quantity);
			    }
			}
			this.IsHealing = true;
		} else {
			healingTroops.Clear();
			this.IsHealing = false;
		}
		
		// Raised on both the null and non-null paths, after all state has been updated.
		if (WoundedTroopsUpdated!=null)
			WoundedTroopsUpdated();
	}

	public void Update (object sender, EventArgs args)
	{
		// Nothing is recomputed while idle, so SecondsRemaining keeps the 0 set when healing
		// ended.
		if (IsHealing==false) return;
		SecondsRemaining = (float)FinishTimeUtc.Subtract(DateTimeService.Current.UtcNow).TotalSeconds;
	}
}
}
