/*
 * Keeps one researcher slot in step with the global researcher and research models. The slot's
 * sibling index in the transform hierarchy picks its researcher, the research that researcher is
 * working on and the speed-up item for that slot. The slot refreshes on enable, whenever the
 * in-progress research collection changes, and when the research model reports a change to it. Its
 * command buys one of the slot's store items.
 */
using System;
using System.ComponentModel;
using System.Collections.Specialized;
using UnityEngine;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Unity;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using GameShared;

namespace GameClient
{
	public class ResearcherSlot : NotificationMonoBehaviour
	{
		#region Static Members
		protected static Turbine.Logging.ILogger Log
		{
			get { return LogManager.GetLogger<ResearcherSlot>(); }
		}
		#endregion

		#region Members
		/// <summary>
		/// Starts as an empty Item; UpdateEntry replaces it, or sets it to null when the slot has
		/// no researcher.
		/// </summary>
		protected Item item = new Item();
		protected StoreItemEntry storeItem;
		protected ResearcherModelEntry researcherModelEntry;
		protected ResearchModelEntry researchModelEntry;
		#endregion
		
		#region Properties

		/// <summary>
		/// Item get for research speedups
		/// </summary>
		/// <value>The item.</value>
		public Item Item 
		{
			get { return item; }
			private set { SetProperty(ref item, value); }
		}
		
		/// <summary>
		/// Gets the static item data for store
		/// </summary>
		public StoreItemEntry StoreItem 
		{
			get { return storeItem; }
			private set { SetProperty(ref storeItem, value); }
		}

		/// <summary>
		/// Researcher model entry for this slot
		/// </summary>
		/// <value>The researcher model entry.</value>
		public ResearcherModelEntry ResearcherModelEntry 
		{
			get { return researcherModelEntry; }
			set {
				// A changed researcher triggers another UpdateEntry; the nested call assigns the
				// same researcher again, so the recursion goes no deeper.
				if(SetProperty(ref researcherModelEntry, value))
				{
					UpdateEntry();
				}
			}
		}

		/// <summary>
		/// Research being worked on
		/// </summary>
		/// <value>The researcher model entry.</value>
		public ResearchModelEntry ResearchModelEntry {
			get { return researchModelEntry; }
			set { SetProperty(ref researchModelEntry, value); }
		}

		#endregion

		#region Mono Functions

		private void OnEnable()
		{
			//don't wait for changes... just update
			UpdateEntry();
		}

		/// <summary>
		/// Register for changes in the researchModel
		/// </summary>
		void Start()
		{
			// Removing before adding keeps the handler from being attached twice if Start runs
			// against a model it is already subscribed to.
			ResearchModel.Current.PropertyChanged -= OnResearchModelChanged;
			ResearchModel.Current.PropertyChanged += OnResearchModelChanged;

			ResearchModel.Current.ResearchInProgress.CollectionChanged -= OnCollectionChanged;
			ResearchModel.Current.ResearchInProgress.CollectionChanged += OnCollectionChanged;
		}

		/// <summary>
		/// Called when destroyed. Unregister for property changes
		/// </summary>
		protected override void OnDestroy()
		{
			try
			{
				// The model may already be gone during shutdown, in which case there is nothing to
				// unsubscribe.
				if (ResearchModel.Current == null)
				{
					return;
				}
				ResearchModel.Current.PropertyChanged -= OnResearchModelChanged;
				ResearchModel.Current.ResearchInProgress.CollectionChanged -= OnCollectionChanged;
			}
			catch
			{
			}
		}

		#endregion 

		#region Event Handlers

		protected void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			UpdateEntry();
		}

		protected void OnResearchModelChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == "ResearchInProgress")
			{
				UpdateEntry();
			}
		}

		#endregion

		#region Functions

		/// <summary>
		/// Based on this gameobjects' index, update this object based on the global research information
		/// </summary>
		protected void UpdateEntry()
		{
			// The slot's position among its siblings is its index into SlotToResearcher and
			// slotToItem, so reordering the children changes which researcher each slot shows.
			int index = transform.GetSiblingIndex();
			if(index >= ResearcherModel.Current.SlotToResearcher.Count)
			{
				// A slot past the last researcher clears its item, store item and research, but
				// keeps whatever researcher it had before.
				Item = null;
				StoreItem = null;
				ResearchModelEntry = null;
			}
			else
			{
				ResearcherModelEntry = ResearcherModel.Current.SlotToResearcher[index];
				ResearchModelEntry rme = new ResearchModelEntry();
				// The lookup uses the researcher's researchingIID; the result is stored whether or
				// not the lookup succeeds.
				ResearchModel.Current.TryGetResearchEntry(researcherModelEntry.researchingIID, out rme);
				ResearchModelEntry = rme;
				// A researcher counts as researching only when it is free or unlocked, has a
				// research entry and that research still has time left; for example, a remaining
				// time of 0 gives false.
				if((researcherModelEntry != null) && (researcherModelEntry.IsFreeOrUnlocked) && (ResearchModelEntry != null) && (ResearchModelEntry.TimeRemaining > 0))
				{
					researcherModelEntry.IsResearching = true;
				}
				else
				{
					researcherModelEntry.IsResearching = false;
				}
				
				// The item and the store entry both come from the same per-slot item ID.
				Item = StaticDataProvider.Get<ItemTable>().Get(ResearcherModel.Current.slotToItem[index]);

				StoreItem = StaticDataProvider.Get<StoreItemTable>().GetEntryForItemDID(ResearcherModel.Current.slotToItem[index]);
			}
		}
		#endregion
		
		#region Commands
		
		private ICommand getandUseItemCommand;
		public ICommand GetAndUseItemCommand
		{
			get{if(getandUseItemCommand == null){getandUseItemCommand = new PromiseCommand(arg => GetAndUseItem());} return getandUseItemCommand;}
		}
		
		#endregion
		
		#region Command Functions
		
		public IPromise GetAndUseItem()
		{
			// Buys exactly one of the slot's store item; the returned promise lets the
			// PromiseCommand track the purchase.
			return PurchaseUtils.PurchaseItemDeferred(StoreItem, 1);
		}
		
		#endregion
	}
}
