using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Turbine;
using Turbine.Collections;
using static Turbine.Guard;
using Turbine.Logging;
using Turbine.Mgp.Accounts;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

namespace GameShared
{
	/// <summary>
	/// Local copy of the player's bags. _items is the canonical record of which bag holds an item,
	/// and each bag's Items list must agree with it; CheckConsistency reports any mismatch.
	/// </summary>
	public class InventoryCache
	{
		/// <summary>
		/// Pairs an item with the key of the bag it currently sits in, so a move between bags can
		/// be detected on the next update.
		/// </summary>
		private class InventoryItemWrapper
		{
			public long Bag { get; set; }
			public InventoryItem Item { get; set; }

			public InventoryItemWrapper( InventoryItem item, long bag )
			{
				Bag = bag;
				Item = item;
			}
		}

		private IAccountService AccountService { get; }
		private Dictionary<long, InventoryBag> _bagMetadata = new Dictionary<long, InventoryBag>();
		private Dictionary<long, InventoryItemWrapper> _items = new Dictionary<long, InventoryItemWrapper>();
		private Dictionary<long, InventoryMaintainer> _maintainers = new Dictionary<long, InventoryMaintainer>();

		private List<InventoryMaintainer> _autoRefreshMaintainers = new List<InventoryMaintainer>();

		/// <summary>
		/// Starts at 1 so a fresh item's default update_stamp of 0 always counts as older than any
		/// refresh.
		/// </summary>
		private ulong _currentUpdateStamp = 1UL;
		private object _syncRoot = new object();
		/// <summary>
		/// Reused scratch list for a full update; it is only touched under _syncRoot.
		/// </summary>
		private List<long> deletedItems = new List<long>();

		/// <summary>
		/// Invoked (on the same thread the InventoryCache is updated on) when the cache
		/// is updated. Does not indicate that the inventory changed, as another refresh
		/// may have gotten the same result.
		/// </summary>
		public event EventHandler<InventoryUpdatedEventArgs> InventoryUpdated;

		/// <summary>
		/// The task scheduler to queue InventoryUpdated events onto.
		/// </summary>
		public ITaskScheduler UnityTaskScheduler { get; set; }

		/// <summary>
		/// Gets the logger instance to use for log events.
		/// </summary>
		/// <value>The logger.</value>
		private ILogger Log { get; }

		/// <summary>
		/// updates the inventory cache with an inventory response.
		/// </summary>
		public static void UpdateInventoryCache(InventoryResponse response, InventoryUpdateType updateType)
		{
			// Resolves the shared cache from the service provider, so a cache registered there is
			// required.
			InventoryCache cache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
			cache.UpdateInventory(response, updateType);
		}


		public InventoryCache( IAccountService accountService, ILogManager logManager )
		{
			AccountService = accountService;
			Log = logManager.GetLogger<InventoryCache>();
		}

		/// <summary>
		/// Updates all automatically refreshed maintainers.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="args">Mg event args not used.</param>
		public void Update( object sender, EventArgs args )
		{
			// Skips refreshes until a player is known, since UpdateInventory reads PlayerId.Value.
			if ( _autoRefreshMaintainers.Count == 0  || !AccountService.PlayerId.HasValue)
			{
				return;
			}
			for ( int i = 0; i < _autoRefreshMaintainers.Count; i++ )
			{
				var maintainer = _autoRefreshMaintainers[i];
				maintainer.Update( this );
			}
		}

		/// <summary>
		/// Forces all maintainers to begin refresh and returns a promise that completes when all refreshes complete.
		/// </summary>
		/// <returns>The all deferred.</returns>
		public IPromise RefreshAllDeferred()
		{
			var list = new List<IPromise>();
			for ( int i = 0; i < _autoRefreshMaintainers.Count; i++ )
			{
				var maintainer = _autoRefreshMaintainers[i];
				maintainer.Expire();
				list.Add( maintainer.CheckAndRefreshDeferred( this ) );
			}
			return Deferred.WhenAll( list );
		}

		/// <summary>
		/// Registers a maintainer.
		/// </summary>
		/// <param name="timeToLive">Amount of time before the inventory is considered expired.</param>
		/// <param name="scheduler">Task scheduler to refresh the inventory on.</param>
		/// <param name="inventoryRefresher">Function to get fresh inventory for the bags. When the promise is successful, results will be handled with UpdateInventory.</param>
		/// <param name="bags">List of bag keys to maintain.</param>
		public void RegisterMaintainer( TimeSpan timeToLive, ITaskScheduler scheduler, Func<IPromise<InventoryResponse>> inventoryRefresher, params DataID[] bags )
		{
			Argument.IsNotNull( bags, nameof(bags) );
			Argument.IsTrue( bags.Length != 0, nameof(bags), "Expected at least one bag type" );
			var maintainer = new InventoryMaintainer( timeToLive, inventoryRefresher, scheduler );
			for ( int i = 0; i < bags.Length; i++ )
			{
				// A bag already owned by a maintainer keeps its first owner; the new maintainer
				// still gets the remaining bags.
				if ( _maintainers.ContainsKey( (long)bags[i] ) )
				{
					Log.Error( "Maintainer already registered for bag {0}", bags[i] );
					continue;
				}
				Log.Trace( "Registering maintainer for {0} [ttl: {1}]", bags[i], timeToLive );
				_maintainers.Add( (long)bags[i], maintainer );
			}
		}

		/// <summary>
		/// Enables or disables auto refresh for a bag.
		/// </summary>
		public void SetAutoRefresh( DataID bag, bool enableRefresh )
		{
			InventoryMaintainer maintainer;
			if ( !_maintainers.TryGetValue( (long)bag, out maintainer ) )
			{
				Log.Error( "Attempting to set auto refresh {0} on bag {1}, which has no InventoryMaintainer", enableRefresh, bag );
				return;
			}
			bool previous = maintainer.AutoRefresh;
			maintainer.SetAutoRefresh( enableRefresh );
			bool current = maintainer.AutoRefresh;
			Log.Info( "Bag {0} AutoRefresh: {1} (requested: {2}, was {3})", bag, current, enableRefresh, previous );
			if ( previous == current )
			{
				return;
			}
			// Only an on/off transition changes the list, so a maintainer appears at most once
			// even when several callers request auto refresh.
			if ( previous == true )
				_autoRefreshMaintainers.Remove( maintainer );
			else
				_autoRefreshMaintainers.Add( maintainer );
		}

		/// <summary>
		/// Expires a bag's cache, forcing a refresh on next access.
		/// </summary>
		/// <param name="bag">ID of the bag to expire.</param>
		public void ExpireBagCache( DataID bag )
		{
			InventoryMaintainer maintainer;
			if ( !_maintainers.TryGetValue( (long)bag, out maintainer ) )
			{
				Log.Error( "Attempting to expire bag {0}, which has no InventoryMaintainer", bag );
				return;
			}
			maintainer.Expire();
		}

		/// <summary>
		/// returns the ReadonlyCollection of items in bagID
		/// </summary>
		public System.Collections.ObjectModel.ReadOnlyCollection<InventoryItem> GetItems( long bagID )
		{
			InventoryBag bag = null;
			lock ( _syncRoot )
			{
				if ( _bagMetadata.TryGetValue( bagID, out bag ) )
				{
					// Builds a snapshot under the lock so later updates do not change the returned
					// collection.
					return ReadOnlyCollectionUtils.Create<InventoryItem>( bag.Items.Select( itemID => _items[itemID].Item ).ToList() );
				}
			}
			return ReadOnlyCollectionUtils.Create<InventoryItem>( ListUtils<InventoryItem>.Empty );
		}

		/// <summary>
		/// Gets a promise which resolves when the cache is up to date, then returns the items.
		/// </summary>
		/// <returns>Promise that will resolve with the items.</returns>
		/// <param name="bagID">bag ID of the bag to get items of.</param>
		public IPromise<System.Collections.ObjectModel.ReadOnlyCollection<InventoryItem>> GetItemsDeferred( long bagID )
		{
			InventoryMaintainer maintainer;
			if ( !_maintainers.TryGetValue( bagID, out maintainer ) )
			{
				// Bags with no maintainer are never refreshed, so this resolves at once with
				// whatever the cache holds.
				return Promise<System.Collections.ObjectModel.ReadOnlyCollection<InventoryItem>>.FromValue( GetItems( bagID ) );
			}
			return maintainer.CheckAndRefreshDeferred( this ).Then( () => GetItems( bagID ) );
		}


		/// <summary>
		/// Attempts to get an item in the cache.
		/// </summary>
		/// <returns><c>true</c> if found.</returns>
		/// <param name="item">The found item, or null.</param>
		/// <param name="itemID">Item identifier.</param>
		public bool TryGetItem( long itemID, out InventoryItem item )
		{
			item = null;
			InventoryItemWrapper wrapper;
			bool result;
			lock ( _syncRoot )
			{
				result = _items.TryGetValue( itemID, out wrapper );
				if ( result )
				{
					item = wrapper.Item;
				}
			}
			return result;
		}

		/// <summary>
		/// Gets an inventory item and its bag from the itemID
		/// </summary>
		public KeyValuePair<DataID, InventoryItem> GetItem( long itemID )
		{
			InventoryItemWrapper wrapper;
			lock ( _syncRoot )
			{
				if ( !_items.TryGetValue( itemID, out wrapper ) )
					return default(KeyValuePair<DataID, InventoryItem>);
				InventoryBag bag;
				// The item can exist while its bag metadata is missing; callers then get the default
				// pair with a null item.
				if ( !_bagMetadata.TryGetValue( wrapper.Bag, out bag ) )
				{
					return default(KeyValuePair<DataID, InventoryItem>);
				}
				return new KeyValuePair<DataID, InventoryItem>( bag.BagType, wrapper.Item );
			}
		}


		/// <summary>
		/// Update the current cache from an inventory response
		/// </summary>
		/// <param name="invResponse">the inventory response from the last refresh</param>
		/// <param name="updateType">the update type: full or delta</param>
		public void UpdateInventory( InventoryResponse invResponse, InventoryUpdateType updateType = InventoryUpdateType.Partial )
		{
			ulong updateStamp;
			Log.Trace( "Updating inventory ({0}) from inventory response: {1}", updateType, invResponse );
			Dictionary<string, List<InventoryItem>> allBags;
			// Responses may hold several owners; only the current player's bags are applied.
			if ( !invResponse.Owners.TryGetValue( AccountService.PlayerId.Value, out allBags ) )
			{
				Log.Warn( "Current player {0} not found in inventory response Owners map: {1}", AccountService.PlayerId.Value, invResponse );
				return;
			}
			lock ( _syncRoot )
			{
				try
				{
					foreach ( var bagContents in allBags )
					{
						Log.Trace( "Processing bag '{0}' ({1} item(s))", bagContents.Key, bagContents.Value.Count );
						DataID bagID = DataID.GetOrCreate( bagContents.Key );
						InventoryBag bag;
						if ( !_bagMetadata.TryGetValue( (long)bagID, out bag ) )
						{
							Log.Trace( "Creating bag metadata for {0}", bagID );
							bag = new InventoryBag( bagID );
							_bagMetadata.Add( (long)bagID, bag );
						}
						List<InventoryItem> newItems = bagContents.Value;
						for ( int i = 0; i < newItems.Count; i++ )
						{
							UpdateItem( bag, newItems[i] );
						}
						// A full update replaces the bag's contents, so any cached item not
						// stamped during this pass is treated as removed.
						if ( updateType == InventoryUpdateType.Full )
						{
							// find items in the cache which weren't deleted, but also weren't updated this pass
							deletedItems.Clear();
							// iterate over bag items -- not items dictionary -- because this saves us from checking that items are in the right bag
							foreach ( long itemID in bag.Items )
							{
								InventoryItemWrapper wrapper;
								if ( !_items.TryGetValue( itemID, out wrapper ) )
								{
									Log.Error( "Unable to find item {0} in the cache for bag {1} which is supposed to be there.", itemID, bagID.Name );
								}
								else
								{
									// UpdateItem stamped every item seen in this response with the
									// current stamp, e.g. stamp 5; an item still at 4 was absent
									// from it.
									if ( wrapper.Item.update_stamp >= _currentUpdateStamp )
									{
										// item appeared in this update; we saw it at this update stamp, so it wasn't deleted
										continue;
									}
									// item didn't appear in this update, and still needs a stamp, so it was deleted
									Log.Trace( "Found deleted item {0}", wrapper.Item );
									deletedItems.Add( wrapper.Item.id );
								}
							}
							// Removal is done after the scan because bag.Items cannot be changed
							// while it is being enumerated.
							foreach ( long itemID in deletedItems )
							{
								_items.Remove( itemID );
								bag.RemoveItem( itemID );
							}
						}
					}
				}
				catch ( Exception ex )
				{
					Log.Error( "Error updating inventory cache: {0}", ex );
				}
				// The stamp advances even when processing threw, so every call gets a distinct
				// stamp passed to listeners.
				updateStamp = _currentUpdateStamp++;
			}
			CheckConsistency();
			try
			{
				Log.Trace( "Invoking handlers for InventoryUpdated" );
				foreach ( var bagContents in allBags )
				{
					DataID bagType = DataID.GetOrCreate( bagContents.Key );
					// Handlers run on the scheduler rather than under the lock; each bag gets its
					// own event.
					UnityTaskScheduler.QueueTask( delegate {
						InventoryUpdated?.Invoke( this, new InventoryUpdatedEventArgs( bagType, bagContents.Value, updateType, updateStamp ) );
					});
				}
			}
			catch ( Exception ex )
			{
				Log.Error( "Error invoking inventory update handlers: {0}", ex );
			}
		}

		/// <summary>
		/// Update an individual item from a response
		/// </summary>
		/// <param name="bag">the bag that contains this item</param>
		/// <param name="item">the item to update</param>
		private void UpdateItem( InventoryBag bag, InventoryItem item )
		{
			// Every item in the response, deleted ones included, is marked with this pass's stamp
			// before anything else.
			item.update_stamp = _currentUpdateStamp;
			if ( item.is_deleted )
			{
				// fairly pointless since ids are not reused. included for completeness though.
				_items.Remove( item.id );
				bag.RemoveItem( item.id );
				return;
			}
			InventoryItemWrapper entry;
			if ( !_items.TryGetValue( item.id, out entry ) )
			{
				bag.AddItem( item.id );
				_items.Add( item.id, new InventoryItemWrapper( item, (long)bag.BagType ) );
			}
			else
			{
				// The item moved bags: it is taken out of the old bag's list so it is listed in
				// exactly one bag.
				if ( entry.Bag != (long)bag.BagType )
				{
					InventoryBag oldBag;
					if ( _bagMetadata.TryGetValue( entry.Bag, out oldBag ) )
					{
						oldBag.RemoveItem( item.id );
					}
					else
					{
						Log.Error( "Updating item {0}: old bag {1} does not exist", item.id, entry.Bag );
					}
					bag.AddItem( item.id );
					entry.Bag = (long)bag.BagType;
				}
				// The cached object is replaced, not merged, so fields absent from the response
				// take their defaults.
				entry.Item = item;
			}
		}

		/// <summary>
		/// Returns a debug friendly string indicating the contents of _items.
		/// </summary>
		public override string ToString()
		{
			var obj = _bagMetadata.Select( kv => new KeyValuePair<DataID, IEnumerable<InventoryItem>>( kv.Value.BagType, kv.Value.Items.Select( itemID => _items[itemID].Item ) ) );
			return JsonConvert.SerializeObject( obj, Formatting.Indented );
		}

		/// <summary>
		/// Calls to this method are dropped entirely by the compiler unless DEBUG is defined.
		/// </summary>
		[System.Diagnostics.Conditional( "DEBUG" )]
		public void CheckConsistency()
		{
			foreach ( var kv in _bagMetadata )
			{
				foreach ( long itemID in kv.Value.Items )
				{
					InventoryItemWrapper itemWrapper;
					if ( !_items.TryGetValue( itemID, out itemWrapper ) )
					{
						Log.Error( "Item {0} found in bag {1}, but not in _items", itemID, kv.Key );
						continue;
					}
					if ( itemWrapper.Bag != kv.Key )
					{
						Log.Error( "Item {0} found in bag {1}, but canonical data in _items expected {2}", itemID, kv.Key, itemWrapper.Bag );
					}
				}
			}
		}
	}

	/// <summary>
	/// Carries the bag contents exactly as received, including deleted entries, and the stamp of
	/// the update that produced them.
	/// </summary>
	public class InventoryUpdatedEventArgs : EventArgs
	{
		public DataID BagType { get; }
		public IList<InventoryItem> BagContents { get; }
		public InventoryUpdateType UpdateType { get; }
		public ulong UpdateStamp { get; }

		public InventoryUpdatedEventArgs( DataID bagType, IList<InventoryItem> bagContents, InventoryUpdateType updateType, ulong updateStamp )
		{
			BagType = bagType;
			BagContents = bagContents;
			UpdateType = updateType;
			UpdateStamp = updateStamp;
		}
	}
}
