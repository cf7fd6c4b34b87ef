/*
 * Base view model for one boost center category: derived classes fill it with the items that grant
 * the category's boost, and it tracks the boost's end time, time left and fraction left for
 * binding. Init stores the category and resets EndTime, and then a subclass calls CommonSetup to
 * pair each item with a store entry it can be bought from. Setting EndTime in the future makes
 * BoostActive true, which hooks Scheduler_Update to the scheduler. That handler refreshes
 * TimeRemaining about once a second, which recomputes TimeRatio, until the end time passes and it
 * unhooks itself. OpenBoostEntryPanel turns the items into BoostEntryItem rows and pushes the
 * entry panel with this object as its data context.
 */
using System;
using System.Collections.Generic;
using GameShared;
using GameClient;
using GameClient.Allegiance;
using Turbine;
using Turbine.Collections;
using Turbine.Logging;
using Turbine.ComponentModel;
using Turbine.Threading.Tasks;

public abstract class BoostCategoryEntry : NotificationObject
{
	protected ILogger log;
	/// <summary>
	/// The DID a subclass matches against live boost or inventory state; it is set by subclasses in
	/// their Init.
	/// </summary>
	protected DataID bonusDID;
	/// <summary>
	/// Set by subclasses only when their Init finishes without throwing; their OnEnable methods
	/// check it before refreshing.
	/// </summary>
	protected bool initialized;
	
	private BoostCenterCategory category; public BoostCenterCategory Category { get { return category; } set { SetProperty (ref category, value, "Category"); } }
	
	/// <summary>
	/// Keyed by item DID and holding only items that pass CommonSetup's store filter, so a missing
	/// key means the item cannot be bought here.
	/// </summary>
	public Dictionary<DataID,StoreItemEntry> AssociatedStoreItems = new Dictionary<DataID, StoreItemEntry>();       //We don't want the UI to listen to these
	private IUnityTaskScheduler scheduler = ServiceProvider.Current.GetService<IUnityTaskScheduler>();
	
	private NotifyList < BoostEntryItem > boostItemList = new NotifyList <BoostEntryItem > (); public NotifyList < BoostEntryItem > BoostItemList { get { return boostItemList; } set { SetProperty (ref boostItemList, value, "BoostItemList"); } }
	
	private float timeRatio; public float TimeRatio { get { return timeRatio; } set { SetProperty (ref timeRatio, value, "TimeRatio"); } }
	
	/// <summary>
	/// Full length of the current boost and the denominator of TimeRatio; a zero value forces the
	/// ratio to 0.
	/// </summary>
	protected TimeSpan originalDuration;
	/// <summary>
	/// BoostActive is recomputed on every set, so the DateTime.MinValue written by Init leaves the
	/// entry inactive.
	/// </summary>
	protected DateTime endTime; public DateTime EndTime { get { return endTime; } set { SetProperty (ref endTime, value, "EndTime"); BoostActive = (EndTime > DateTimeService.Current.UtcNow); } }
	private TimeSpan timeRemaining; public TimeSpan TimeRemaining { get { return timeRemaining; } set { SetProperty (ref timeRemaining, value, "TimeRemaining"); UpdateTimeRatio (); } }
	
	/// <summary>
	/// Only a change to true subscribes Scheduler_Update; the handler removes itself once the end
	/// time passes, which also sets this back to false.
	/// </summary>
	private bool boostActive; public bool BoostActive { get { return boostActive; } set { if (SetProperty (ref boostActive, value, "BoostActive")) if (BoostActive) scheduler.Update += Scheduler_Update; } }
	
	//default icon
	private const string defaultIcon = "icon_boost.png";
	private string categoryIcon; public string CategoryIcon { get { return categoryIcon; } set { SetProperty (ref categoryIcon, value, "CategoryIcon"); } }
	public string Icon { get { return Category.Icon; } }
	public NotifyList<Item> AssociatedItems { get { return associatedItems; } set { SetProperty(ref associatedItems, value, "AssociatedItems"); } }
	private NotifyList<Item> associatedItems = new NotifyList<Item>();
	protected InventoryCache invCache = ServiceProvider.Current.GetService<InventoryCache>();
	private DateTime lastUpdateTime;

	public virtual void Init(BoostCenterCategory boostCategory)
	{
		Category  = boostCategory;
		log = LogManager.Current.GetLogger<BoostCategoryEntry>();
		
		//set endtime to minval as default
		EndTime = DateTime.MinValue;
	}

	/// <summary>
	/// Both collections are cleared first, so a null list leaves the entry with no items. An item
	/// gets a store entry only if one exists, is not hidden and costs more than zero, and it must
	/// also either have no ripcord name or have that ripcord enabled for the current environment.
	/// </summary>
	protected void CommonSetup(List<Item> itemList)
	{
		AssociatedItems.Clear();
		AssociatedStoreItems.Clear();
		if (itemList == null)
			return;
		
		AssociatedItems.AddRange(itemList);

		var storeItemTable = StaticDataProvider.Get<StoreItemTable>();

		foreach(var i in AssociatedItems)
		{
			var storeItem = storeItemTable.GetEntryForItemDID(i.DID);
			if (storeItem == null || storeItem.HideInStore || storeItem.Cost <= 0 || 
			    ( !storeItem.RipcordName.IsNullOrEmpty() && !RipcordModel.Current.IsRipcordEnabledForCurrentEnvironment(storeItem.RipcordName)))
				continue;
			
			AssociatedStoreItems.Add(i.DID,storeItem);
		}
	}

	private void UpdateTimeRatio()
	{
		var now = DateTimeService.Current.UtcNow;
		// Example: 30 minutes left of a 2-hour boost gives 1800 / 7200 = 0.25. A zero duration
		// returns 0 rather than dividing by zero.
		if (EndTime <= now || originalDuration.TotalSeconds == 0)
		{
			TimeRatio = 0f;
			return;
		}
		TimeRatio = (float)(TimeRemaining.TotalSeconds/originalDuration.TotalSeconds);
	}

	public void Scheduler_Update(object sender, EventArgs args)
	{
		var now = DateTimeService.Current.UtcNow;
		// Limits the work to once per second; lastUpdateTime starts at DateTime's default, so the
		// first call always gets through.
		if (now - lastUpdateTime < TimeSpan.FromSeconds(1))
			return;
		
		lastUpdateTime = now;
		
		if (now > endTime)
		{
			scheduler.Update -= Scheduler_Update;
			// Setting TimeRemaining runs UpdateTimeRatio, which sees that EndTime has already
			// passed and writes 0.
			TimeRemaining = TimeSpan.MinValue;
			BoostActive = false;
		}
		else
		{
			TimeRemaining = EndTime - now;
		}
	}

	protected void OpenBoostEntryPanel()
	{
		// Stops only for categories flagged as incompatible with a Seat of Power when the player
		// owns one; SeatOfPowerError has already shown the notice.
		if (Category.SoPIncompatible && SeatOfPowerError())
			return;

		PanelOptions buyPanelOptions = new PanelOptions();
		buyPanelOptions.panelType = PanelType.BoostEntryPanel;
				
		BoostItemList.Clear(); //The UI can only show as many entries as there are in this list!
		
		// Items with a store entry are always listed, while items without one are listed only when
		// owned, so they can be used but not bought.
		foreach(var item in AssociatedItems)
		{
			StoreItemEntry storeEntry;
			if (AssociatedStoreItems.TryGetValue(item.DID, out storeEntry))
			{
				BoostItemList.Add(new BoostEntryItem(item,storeEntry));
			}
			else
			{
				BoostEntryItem noStoreItem = new BoostEntryItem(item,null);
				if (noStoreItem.ItemInInventory.Owned)
					BoostItemList.Add(noStoreItem);
			}
		}
		
		buyPanelOptions.DataContext = this;
			
		//Do this in the next frame so we don't overlap the panel being opened by clicking on the map (hack-tastic)
		ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.PushPanelDeferred(buyPanelOptions);
	}

	/// <summary>
	/// Returns true when the local player owns a Seat of Power in their allegiance, and in that
	/// case first shows a notice titled with the category name.
	/// </summary>
	protected bool SeatOfPowerError()
	{
		var sop = AllegianceModel.Current.MyAllegiance.GetPlayerOwnedSeatOfPower(PlayerModel.Current.MyPlayer.PlayerId);
		if(sop != null) //If this user has a Seat of Power, don't allow them to open this panel
		{
			DialogUtils.CreateCookie(LocalizationService.Current.Get(Category.Name),LocalizationService.Current.Get("BOOST_CENTER_SOPINCOMPATIBLE"),DialogUtils.CookieType.MED,"icon_view_seats_of_power.png");
		}
		return sop != null;
	}
}
