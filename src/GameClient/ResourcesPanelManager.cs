/*
 * Drives the resources panel for one currency at a time. Awake builds one panel item for each item
 * that grants resources; the Bindings component first hands over a currency ID as its data
 * context, which is turned into the current currency entry before the context is replaced with
 * this manager. Choosing a currency sets steel mode, looks up the protected amount for the four
 * protected currencies and records an analytics panel event. A nested generator filters the list
 * view so it shows only items that grant the chosen resource and are either for sale or still
 * owned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Unity;
using GameShared;
using GameClient;
using Turbine.Unity.Bindings;

public class ResourcesPanelManager : NotificationMonoBehaviour
{
	#region Members
	private Bindings binding;
	private CurrencyModelEntry currencyEntry;
	private bool steelMode;
	private NotifyList<ResourcePanelItem> resourceItemList;
	
	#endregion
	
	#region Properties

	void Awake()
	{
		// The list is built once per component, from every item the item table reports for item
		// gain.
		ResourceItemList = new NotifyList<ResourcePanelItem>();

		//Generate list of resource item entries
		ItemTable itemTable = StaticDataProvider.Get<ItemTable>();

		List<Item> availableResourceList = itemTable.GetAllItemsForItemGain();
		for(int i = 0; i < availableResourceList.Count; i++)
		{
			ResourceItemList.Add(new ResourcePanelItem(availableResourceList[i]));
		}
	}
	
	/// <summary>
	/// Called when the gameObject is enabled, to refresh bindings data
	/// </summary>
	void OnEnable()
	{
		if (binding == null)
		{
			binding = this.GetComponent<Bindings>();
			// Without a Bindings component the panel neither refreshes nor subscribes to context
			// changes.
			if (binding == null) { return; }
		}
		RefreshBindings();
		
		// Subscribed on every enable and removed in OnDisable, so each enable and disable pair
		// stays balanced.
		binding.PropertyChanged += Binding_PropertyChanged;
	}

	void OnDisable()
	{
		// Marks the wallet bag cache as expired each time the panel closes.
		ServiceProvider.Current.GetRequiredService<InventoryCache>().ExpireBagCache(ReservedDataID.WalletBag);

		if (binding != null)
		{
			binding.PropertyChanged -= Binding_PropertyChanged;
		}
	}

	private void Binding_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		if(e.PropertyName.Equals("DataContext", StringComparison.InvariantCulture))
		{
			RefreshBindings();
		}
	}

	private void RefreshBindings()
	{
		//Set which currency to show
		if(binding.DataContext is DataID)
		{
			DataID currencyDataID = (DataID)binding.DataContext;
			SetTargetCurrency(currencyDataID);
			
			// The bound views read from this manager after the swap, not from the raw currency ID.
			binding.DataContext = this;
		}
	}

	/// <summary>
	/// The currency that is object is showing the entry of.
	/// </summary>
	/// <value>The currency entry.</value>
	public CurrencyModelEntry CurrencyEntry
	{
		get{return currencyEntry;}
		// Assigning the entry also recomputes SteelMode and the protected values, so CurrencyEntry
		// must not be set to null.
		set{SetProperty(ref currencyEntry, value); 
			SteelMode = ReservedDataID.CurrencySteel == CurrencyEntry.CurrencyDID;
			UpdateProtectedCurrency();}
	}


	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="ResourcesPanelManager"/> steel mode.
	/// </summary>
	/// <value><c>true</c> if steel mode; otherwise, <c>false</c>.</value>
	public bool SteelMode
	{
		get { return steelMode; }
		set { SetProperty(ref steelMode, value); }
	}

	/// <summary>
	/// Items that grant resources
	/// </summary>
	public NotifyList<ResourcePanelItem> ResourceItemList
	{
		get { return resourceItemList; }
		set { SetProperty(ref resourceItemList, value); }
	}
	#endregion
	
	#region Commands
	private ICommand setTargetCurrencyCommand = null;
	/// <summary>
	/// Command to pass to list view buttons to determine which currency to show
	/// </summary>
	public ICommand SetTargetCurrencyCommand
	{
		// Buttons pass the currency as a DataID argument, which is cast for both running the
		// command and checking whether it can run.
		get{if(setTargetCurrencyCommand == null){setTargetCurrencyCommand = new RelayCommand(arg => this.SetTargetCurrency((DataID)arg),
		                                                                                     arg => CanSetTargetCurrency((DataID)arg));} return setTargetCurrencyCommand;}
	}
	#endregion
	
	#region Command Functions
	/// <summary>
	/// Sets the target currency.
	/// </summary>
	/// <param name="currency">Currency to show.</param>
	private void SetTargetCurrency(DataID currency)
	{
		CurrencyEntry = (ServiceProvider.Current.GetRequiredService<CurrencyModel>()).GetOrCreateCurrencyEntry(currency);
		// Refreshes the command's can-run state, so the button for the currency now shown becomes
		// disabled.
		setTargetCurrencyCommand.SafeUpdate();
		
		PanelViewStack panelViewStack = PanelViewService.Current.PanelViewStack;
		// The current panel type is passed twice, and the currency name is added as the extra
		// analytics detail.
		AnalyticEventUtils.UIPanelOpen(panelViewStack.CurrentPanelType, panelViewStack.CurrentPanelType, currency.Name);
	}
	
	/// <summary>
	/// Can only set target if it's different than current
	/// </summary>
	/// <returns><c>true</c> if this instance can set target currency the specified currency; otherwise, <c>false</c>.</returns>
	/// <param name="currency">Currency to show.</param>
	private bool CanSetTargetCurrency(DataID currency)
	{
		// Returns false for the currency already shown, so choosing it again does nothing.
		return currency != CurrencyEntry.CurrencyDID;
	}
	#endregion

	#region ProtectedCurrency

	public long ProtectedCurrency{
		get{ return protectedCurrency;}
		set{SetProperty(ref protectedCurrency, value);}
	}
	long protectedCurrency;

	public string ProtectedCurrencyString
	{
		get{ return protectedCurrencyString;}
		set{SetProperty(ref protectedCurrencyString, value);}
	}
	string protectedCurrencyString;

	void UpdateProtectedCurrency()
	{
		DataID protectedDataID = DataID.Invalid;

		// Only food, wood, stone and iron have protected amounts.
		switch(CurrencyEntry.CurrencyDID.Name)
		{
			case "curr_food":
				protectedDataID = ReservedDataID.Driven_FoodProtected;
				break;
			case "curr_wood":
				protectedDataID = ReservedDataID.Driven_WoodProtected;
				break;
			case "curr_stone":
				protectedDataID = ReservedDataID.Driven_StoneProtected;
				break;
			case "curr_iron":
				protectedDataID = ReservedDataID.Driven_IronProtected;
				break;
			default:
				// Any other currency returns here, leaving ProtectedCurrency and
				// ProtectedCurrencyString at their previous values.
				return;
		}

		// The key is built from the upper-cased currency name, for example curr_wood gives
		// PROTECTED_CURR_WOOD.
		ProtectedCurrencyString = LocalizationService.Current.Get(
			string.Format("PROTECTED_{0}", CurrencyEntry.CurrencyDID.Name.ToUpper())
		);

		if(protectedDataID != DataID.Invalid)
		{
			PropertyModelEntry propModelEntry = GameClient.PropertyModel.Current.GetPropertyModelEntry(protectedDataID);
			// The property value is cast to long, dropping any fractional part.
			ProtectedCurrency = (long)propModelEntry.PropertyValue;
		}
	}

	#endregion
}

namespace GameClient {
	/// <summary>
	/// Decides which resource items get a view, and leaves creating, matching and disposing views
	/// to the serialized base generator.
	/// </summary>
	public class ResourcesPanelViewGenerator : ItemViewGenerator {
		private ListView listView;
		[SerializeField] private ItemViewGenerator baseGenerator;

		private DataID resourceType;
		public DataID ResourceType
		{
			get { return resourceType; }
			// Refreshes the list so the filter is applied again at once; listView is only assigned
			// in Awake, so this setter relies on Awake having run.
			set { resourceType = value; listView.Refresh(); }
		}

		void Awake()
		{
			listView = GetComponent<ListView>();
			listView.itemViewGenerator = this;
		}

		public override GameObject GetOrCreateItemView(object item, GameObject parent = null)
		{
			if (!(item is global::ResourcePanelItem))
				return null;

			global::ResourcePanelItem resource = item as global::ResourcePanelItem;
			// Items that grant a different resource than ResourceType get no view.
			if (ResourceType != resource.ItemInData.ItemGained.Item)
				return null;

			// An item that is not sold in the store is shown only while at least one is owned.
			if(resource.StoreItem == null && resource.ItemInInventory.Quantity <= 0)
				return null;

			return baseGenerator.GetOrCreateItemView(item, parent);
		}
		
		public override void DisposeItemView(GameObject itemView)
		{
			baseGenerator.DisposeItemView(itemView);
		}
		
		public override bool IsItemMatchForGameObject(object item, GameObject gameObjectInstance)
		{
			return baseGenerator.IsItemMatchForGameObject(item, gameObjectInstance);
		}
		
		public override GameObject GetPrefabForItem(object item) 
		{
			return baseGenerator.GetPrefabForItem(item);
		}
	}
}
