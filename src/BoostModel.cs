/*
 * Tracks the player's boost items from the boost bag of the inventory cache, keyed by item
 * definition, and raises Updated after each batch that changes them. Initialize subscribes to
 * cache updates and to the scheduler's Update event, then loads the bag's current contents. Each
 * later boost-bag update flows through UpdateItemsFromCache into BoostModelEntry objects.
 * nextExpiry holds the earliest end time seen among active boosts, and Update expires the bag
 * cache once that time passes. Adding or refreshing a peace shield entry also reschedules its
 * local push notification.
 */
using GameShared;
using Turbine;
using System;
using Turbine.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using Turbine.Logging;
using Turbine.Threading.Tasks;
using GameClient.PushNotifications;

[Turbine.ComponentModel.ServiceAttribute]
public class BoostModel : NotificationObject, IInitializeService
{

	public event Action Updated;

	private Dictionary<DataID, BoostModelEntry> boostMap;
	/// <summary>
	/// Earliest end time among active boosts seen so far; MaxValue means nothing is pending.
	/// </summary>
	private DateTime nextExpiry = DateTime.MaxValue;
	
	InventoryCache inventoryCache;

	private IUnityTaskScheduler unityTaskScheduler;

	public BoostModel(InventoryCache inventoryCache, IUnityTaskScheduler unityTaskScheduler, ILogManager logManager)
	{
		this.Log = logManager.GetLogger<BoostModel>();
		boostMap = new Dictionary<DataID, BoostModelEntry>();
		this.inventoryCache = inventoryCache;
		this.unityTaskScheduler = unityTaskScheduler;
	}

	private ILogger Log { get; set; }

	public static BoostModel Current
	{
		get { return ServiceProvider.Current.GetService<BoostModel>(); }
	}

	/// <summary>
	/// Runs on each scheduler Update. Once the current time reaches nextExpiry, it resets the
	/// marker and expires the cached boost bag, so expiry is requested once per passed end time.
	/// </summary>
	public void Update(object sender, EventArgs args)
	{
		if(DateTime.Compare(nextExpiry, DateTimeService.Current.UtcNow) <= 0)
		{
			nextExpiry = DateTime.MaxValue;
			inventoryCache.ExpireBagCache(ReservedDataID.BoostBag);
		}
	}

	public void Initialize()
	{
		inventoryCache.InventoryUpdated += InventoryCache_InventoryUpdated;
		unityTaskScheduler.Update += Update;
		// Stamp 0 and no full refresh mean the stamp-based reset in UpdateItemsFromCache is
		// skipped for this first load.
		UpdateItemsFromCache(inventoryCache.GetItems((long)ReservedDataID.BoostBag), 0ul, false);
	}

	public bool TryGetPeaceShieldID(out long peaceShieldID)
	{

		BoostModelEntry peaceShieldEntry;
		// Entries reset to default have quantity 0 and EndTime MinValue, so a used-up or deleted
		// shield fails both checks.
		if(TryGetItemOfType(ReservedDataID.BoostPeaceShield, out peaceShieldEntry)
			&& peaceShieldEntry.Quantity > 0 && peaceShieldEntry.IsActive)
		{
			peaceShieldID = peaceShieldEntry.ID;
			return true;
		}

		peaceShieldID = 0;
		return false;
	}

	private void InventoryCache_InventoryUpdated(object sender, InventoryUpdatedEventArgs args)
	{
		if(args.BagType == ReservedDataID.BoostBag)
		{
			// Only a full-bag overwrite allows entries missing from the new contents to be cleared
			// by stamp.
			bool isFullRefresh = args.UpdateType == InventoryUpdateType.FullBagOverwrite;
			UpdateItemsFromCache(args.BagContents, args.UpdateStamp, isFullRefresh);
		}
	}

	private void UpdateItemsFromCache(IList<InventoryItem> inventoryItems, ulong updateStamp, bool isFullRefresh)
	{
		bool didChange = false;

		for(int i = 0; i < inventoryItems.Count; ++i)
		{
			InventoryItem item = inventoryItems[i];
			DataID itemDef = DataID.GetOrCreate(item.item_def);

			if(itemDef == DataID.Invalid)
			{//MissingDataCheck
				continue;
			}

			BoostModelEntry itemEntry;
			if(boostMap.TryGetValue(itemDef, out itemEntry))
			{
				// Any item matching a known entry counts as a change, even if its values are the
				// same.
				didChange = true;
				itemEntry.UpdateFromCache(item);
				if(itemEntry.IsActive && DateTime.Compare(itemEntry.EndTime, nextExpiry) < 0)
					nextExpiry = itemEntry.EndTime;

				if(itemEntry.DID.Equals(ReservedDataID.BoostPeaceShield))
					UpdatePeaceShieldNotification(itemEntry);
			}
			else
			{
				BoostModelEntry entry = new BoostModelEntry(item);
				// Items without boost static data are not stored, so they are tried again on the
				// next update that contains them.
				if(entry.IsInvalid)
				{//MissingDataCheck
					continue;
				}

				// nextExpiry is only moved earlier here; Update resets it once it has passed.
				if(entry.IsActive && DateTime.Compare(entry.EndTime, nextExpiry) < 0)
					nextExpiry = entry.EndTime;
				boostMap.Add(itemDef, entry);

				if(entry.DID.Equals(ReservedDataID.BoostPeaceShield))
					UpdatePeaceShieldNotification(entry);

				didChange = true;
			}
		}

		// After an overwrite, each entry whose ItemStamp is older than the overwrite stamp is
		// reset. With stamp 50, an entry last updated at 40 is zeroed, while one just refreshed to
		// 50 is kept.
		if(isFullRefresh && updateStamp > 0)
		{
			didChange = true;

			foreach(KeyValuePair<DataID, BoostModelEntry> boostKVPair in boostMap)
			{
				BoostModelEntry boostModelEntry = boostKVPair.Value;
				boostModelEntry.UpdateBasedOnUpdateStamp(updateStamp);
			}
		}

		// Listeners are called once per batch, not once per item.
		if(didChange && Updated != null)
			Updated();
	}

	/// <summary>
	/// Gets all items that grant a given boost, if any.
	/// </summary>
	public bool TryGetItemsByBoost(DataID boostDef, out List<Item> items)
	{
		ItemTable itemData = StaticDataProvider.Get<ItemTable>();
		items = itemData.GetAllItemsForBoostGranted(boostDef);
		return items.Count > 0;
	}

	public bool TryGetItemOfType(DataID itemDef, out BoostModelEntry itemEntry)
	{
		return boostMap.TryGetValue(itemDef, out itemEntry);
	}

	public bool HasAnyOfType(DataID dataID)
	{
		BoostModelEntry item;
		return boostMap.TryGetValue(dataID, out item)
			&& item.Quantity > 0
			&& item.IsActive;
	}

	/// <summary>
	/// Cancels the first pending peace-shield-expired notification and schedules a new one. A
	/// failure while finding or cancelling is logged, and scheduling still proceeds.
	/// </summary>
	private void UpdatePeaceShieldNotification(BoostModelEntry modelEntry)
	{
		//Schedule the notification.
		//Remove the other notification because we can only have one peace shield
		if(!NotificationService.Current.IsSupported)
		{
			LogManager.Current.GetLogger<BoostModel>().Debug("Peace Shield Notification not supported");
			return;
		}

		try
		{
			IEnumerable<PeaceShieldExpiredPushNotification> peaceShieldNotifications =
				NotificationService.Current.LocalCoordinator.GetNotificationsOfType<PeaceShieldExpiredPushNotification>();
			foreach(var notification in peaceShieldNotifications)
			{
				if(modelEntry.DID.Equals(ReservedDataID.BoostPeaceShield))
				{
					NotificationService.Current.LocalCoordinator.Cancel(notification);
					break;
				}
			}
		}
		catch(Exception e)
		{
			LogManager.Current.GetLogger<BoostModel>().Error("Failed to reschedule notification: {0}", e);
		}

		NotificationService.Current.LocalCoordinator.Schedule(new PeaceShieldExpiredPushNotification());
		LogManager.Current.GetLogger<BoostModel>().Debug("Updated Peace Shield Notification");
	}
}
