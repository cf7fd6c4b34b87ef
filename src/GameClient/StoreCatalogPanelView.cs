/*
 * Store panel that shows one catalog category at a time and exposes its hot and regular item
 * lists, filtered for display. Changing CurrentCategory through SetCategoryCommand re-raises both
 * lists, refreshes the command's enabled state and sends a panel-open analytics event. Each list
 * lazily walks the sorted catalog and skips three kinds of item: those blocked by a disabled
 * ripcord, those marked hidden, and those whose sprite is not in the asset bundles.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Turbine;
using Turbine.Bindings;
using Turbine.Collections;
using Turbine.ComponentModel;

using GameClient;
using GameShared;

namespace GameClient {
	public class StoreCatalogPanelView : PanelView 
	{
		private StoreItemTable catTable;
		/// <summary>
		/// Starts at Featured. catTable is loaded in Awake, so the lists must not be read before
		/// Awake runs.
		/// </summary>
		private CatalogCategory currentCategory = CatalogCategory.Featured;

		public CatalogCategory CurrentCategory
		{
			get
			{
				return currentCategory;
			}
			set
			{
				if ( SetProperty ( ref currentCategory, value, "CurrentCategory"))
				{
					RaisePropertyChanged("HotList");
					RaisePropertyChanged("RegularList");

					// CanSetCategory compares against the current category, so the command's
					// enabled state must be refreshed after each change.
					SetCategoryCommand.SafeUpdate();
					global::AnalyticEventUtils.UIPanelOpen(InstancePanelOptions.panelType, 
						PanelViewService.Current.PanelViewStack.CurrentPanelType, CurrentCategory.ToString());
				}
			}
		}

		private bool BlockedByRipcord(DataID ripcordID)
		{
			return !RipcordModel.Current.IsRipcordEnabledForCurrentEnvironment(ripcordID);
		}

		private static bool ItemHasRipcord(StoreItemEntry entry)
		{
			return !string.IsNullOrEmpty(entry.RipcordName);
		}


		public IEnumerable<StoreItemEntry> HotList
		{
			get
			{
				// The iterator is lazy, so the filters run each time a binding enumerates the
				// list, reading ripcord and asset state at that moment.
				foreach ( StoreItemEntry entry in catTable.SortedCatalog[CurrentCategory].HotList )
				{	
					// Entries without a ripcord name are never blocked.
					if (ItemHasRipcord(entry) && BlockedByRipcord(DataID.GetOrCreate(entry.RipcordName)))
					{
						continue;
					}

					if (entry.HideInStore)
					{
						continue;
					}

					Item itemEntry = StaticDataProvider.Get<ItemTable>().Get ( entry.Item );
					if (AssetBundleUtils.HasAsset(itemEntry.Sprite))
					{
						yield return entry;
					}
				}
			}
		}

		public IEnumerable<StoreItemEntry> RegularList
		{
			get
			{
				foreach ( StoreItemEntry entry in catTable.SortedCatalog[CurrentCategory].RegularList )
				{
					if (ItemHasRipcord(entry) && BlockedByRipcord(DataID.GetOrCreate(entry.RipcordName)))
					{
						continue;
					}

					if (entry.HideInStore)
					{
						continue;
					}

					Item itemEntry = StaticDataProvider.Get<ItemTable>().Get ( entry.Item );
					if (AssetBundleUtils.HasAsset(itemEntry.Sprite))
					{
						yield return entry;
					}
				}
			}
		}

		private void Awake()
		{
			catTable = StaticDataProvider.Get<StoreItemTable>();
		}
		
		private ICommand setCategoryCommand;
		public ICommand SetCategoryCommand
		{
			get
			{
				if( setCategoryCommand == null)
				{
					setCategoryCommand = new RelayCommand((arg) => {
						CurrentCategory = (CatalogCategory)arg;
					}, (arg) => { return CanSetCategory ( (CatalogCategory)arg ) ; });
				}
				return setCategoryCommand;
			}
		}
		/// <summary>
		/// Reselecting the category already shown is disabled.
		/// </summary>
		public bool CanSetCategory( CatalogCategory cat ){ return cat != CurrentCategory;}

	}
}
