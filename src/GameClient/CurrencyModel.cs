using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Turbine.Logging;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using Turbine;
using Turbine.DependencyInjection;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using GameShared;
using GameClient;
using ItemServiceClient;

namespace GameClient
{
	/// <summary>
	/// Only fields marked JsonProperty go into ToString's JSON, so the logger and the lock are left
	/// out.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CurrencyModel
	{
		ILogger Log { get; set; }

		/// <summary>
		/// All currency entries indexed by currency DID ID
		/// </summary>
		[JsonProperty]
		private Dictionary <long, CurrencyModelEntry> currencyEntries = new Dictionary <long, CurrencyModelEntry>();

		/// <summary>
		/// A lock object for thread safety
		/// </summary>
		private object currencyLock = new object();

		/// <summary>
		/// Creates a new instance of a CurrencyModel
		/// </summary>
		public CurrencyModel(IUnityTaskScheduler taskScheduler, InventoryCache inventoryCache, ItemService itemService)
		{
			// Make sure our logger is ready
			Log = LogManager.GetLogger<CurrencyModel>();

			// Cache of items has changed, update the models
			inventoryCache.InventoryUpdated += HandleInventoryUpdate;

			// Populate all currency entries from the cache
			UpdateCurrenciesFromCache(inventoryCache.GetItems((long)ReservedDataID.WalletBag));

			// Listen for upkeep events from the server
			RoninFeedService.Current.AddListener<PlayerFeed, UpkeepTriggeredEvent>(HandleUpkeepTriggered);
		}

		/// <summary>
		/// Gets the CurrencyModelEntry for the given currency DID, creating it if it doesn't exist
		/// </summary>
		public CurrencyModelEntry GetOrCreateCurrencyEntry(long currencyID)
		{
			// Make sure only one person is changing this dictionary at a time
			// for thread safety
			CurrencyModelEntry entry;
			lock (currencyLock)
			{
				// See if the entry already exists
				if (currencyEntries.TryGetValue(currencyID, out entry))
					return entry;
			}

			// Doesn't exist yet, create it
			// It is built outside the lock: it resolves other models, which may be building on
			// another thread that is waiting for this lock.
			CurrencyModelEntry created = new CurrencyModelEntry(currencyID);
			// Lookup and insert happen under one lock, so two threads asking for a new currency
			// cannot both add it and throw on a duplicate key.
			lock (currencyLock)
			{
				if (!currencyEntries.TryGetValue(currencyID, out entry))
				{
					entry = created;
					currencyEntries.Add(currencyID, entry);
				}

				// Otherwise just send back what we found
			}

			return entry;
		}

		/// <summary>
		/// Only wallet-bag updates touch currency quantities; other bags are ignored.
		/// </summary>
		void HandleInventoryUpdate(object sender, InventoryUpdatedEventArgs args)
		{
			if (args.BagType == ReservedDataID.WalletBag)
				UpdateCurrenciesFromCache(args.BagContents);
		}

		/// <summary>
		/// Iterate through the current ItemCache and update the quantities
		/// of the currency entries in the model
		/// </summary>
		private void UpdateCurrenciesFromCache(IList<InventoryItem> inventoryItems)
		{
			// A null list is logged and the update skipped rather than throwing into the
			// InventoryUpdated event.
			try
			{
				Guard.Argument.IsNotNull(inventoryItems, nameof(inventoryItems));
			}
			catch (Exception e)
			{
				Log.Error("DANA AND LEE ARE INTERESTED IN THIS HAPPENING!\n{0}", e);
				return;
			}
			for (int i = 0; i < inventoryItems.Count; ++i)
			{
				InventoryItem item = inventoryItems[i];
				// Each item is guarded on its own, so one bad entry does not stop the remaining
				// quantities from updating.
				try
				{
					// See if we care about this item
					CurrencyModelEntry entry = GetOrCreateCurrencyEntry(item.item_def);

					// Then update the quantity and the amount of time
					entry.quantity = item.quantity;
				}
				catch (Exception e)
				{
					Log.Error("Exception while updating currency quantity with DataId [{0}] \n{1}", item.item_def, e);
				}
			}
		}

		/// <summary>
		/// Upkeep changes wallet amounts on the server, so the wallet bag cache is expired to force
		/// a fresh read.
		/// </summary>
		private void HandleUpkeepTriggered(object sender, UpkeepTriggeredEvent e)
		{
			// Just in case we got the server event to update the wallets, we'll update them ourselves
			ServiceProvider.Current.GetRequiredService<InventoryCache>().ExpireBagCache(ReservedDataID.WalletBag);

			DialogUtils.CreateCookie(
				LocalizationService.Current.Get("UPKEEP_TRIGGERED_TITLE"),
				LocalizationService.Current.Get("UPKEEP_TRIGGERED_TEXT"),
				DialogUtils.CookieType.FAST,
				"icon_cur_food.png");
		}

		/// <summary>
		/// Gets the quantity of the currency specified by GetDataIDByID(currencyID).
		/// </summary>
		public long GetQuantity(long didCurrency)
		{
			// Asking for an unknown currency creates its entry, so the answer is the entry's
			// quantity, which starts at zero.
			CurrencyModelEntry entry = GetOrCreateCurrencyEntry(didCurrency);
			return entry.quantity;
		}

		/// <summary>
		/// Returns true if the pawn has enough of that lovely item. False if the player doesn't have enough.
		/// </summary>
		public bool CanAfford(ItemQuantity itemQuantity)
		{
			Item item = StaticDataProvider.Get<ItemTable>().Get(itemQuantity.Item);

			// Only wallet-bag items are answered here; anything else logs a warning and reports
			// not affordable.
			if (!ReservedDataID.WalletBag.Equals(item.DefaultBag))
			{
				Log.Warn("Asked the wallet if we could afford {0} when we should have been asking inventory", itemQuantity.Item.Name);
				return false;
			}

			CurrencyModelEntry entry = GetOrCreateCurrencyEntry(itemQuantity.Item);
			return entry.quantity >= itemQuantity.Quantity;
		}

		/// <summary>
		/// Returns the maximum amount the player could possibly afford of a given cost ItemQuantity, so for example, if the costData was {Food - 10. Wood - 20}, given {Wood - 40, Food - 50},
		/// the function would return 2. The costReductionProperty calculation is also part of this, so if the property was Reduce_Food, it would reduce the food by whatever property percentage it
		/// reduced the food by
		/// </summary>
		public int GetMaxAffordable(List<ItemQuantity> costData, List<ItemQuantity> costOffset, double costReductionProperty = 0f, int clamp = Int32.MaxValue)
		{
			// Each cost line can only lower the result, so it starts at the clamp and ends as the
			// minimum across all lines.
			int maxAffordable = clamp;

			for (int i = 0; i < costData.Count; ++i)
			{
				long quantityOffset = 0;

				// Get the total offset from all the itemQuantitys in costOffset, that match costData[i].DataID
				for (int j = 0; j < costOffset.Count; ++j)
				{
					// Offsets for the same item are summed and taken off the held amount before
					// dividing.
					if (costData[i].Item.Equals(costOffset[j].Item))
						quantityOffset += costOffset[j].Quantity;
				}

				// Get the quantity of the current ID from the wallet
				CurrencyModelEntry entry = GetOrCreateCurrencyEntry(costData[i].Item);
				double buffModifiedValue = PropertyModel.CalculateBuffReduceFormula(costData[i].Quantity, costReductionProperty);

				// Update maxAffordable to be the amount the player could afford of that itemQuantity, clamping it at the max value
				maxAffordable = (int)Math.Min(clamp, (entry.quantity - quantityOffset) / buffModifiedValue);

				// Update the clamp so the math short circuits more often later when it cant afford something
				clamp = Math.Min(clamp, maxAffordable);

				// We can't afford anything, so no reason to continue to iterate, just return 0
				if (maxAffordable <= 0)
					return 0;
			}

			// With an empty cost list the clamp comes back unchanged, Int32.MaxValue by default.
			return maxAffordable;
		}

		/// <summary>
		/// Given a DataID of currency, and a quantity, determines how much gold it is worth
		/// In the case the quantity is greater than what the player has, we'll use the conversion to calculate what
		/// the shortfall would cost
		/// </summary>
		public double CurrencyToGold(long didCurrency, double quantity)
		{
			// Get the currency entry.  We should already have it so we shouldn't have to create it.
			CurrencyModelEntry entry = GetOrCreateCurrencyEntry(didCurrency);

			// This is the price we're returning
			double retVal = 0.0;

			// Get our current quantity, and see if we need to convert the price
			long currentQuantity = entry.quantity;
			// Only the part above what the player holds is priced; if the player already has
			// enough, the price is zero.
			if (quantity > currentQuantity)
			{
				// We need to convert
				// So we have a shortfall
				double currencyShortfall = quantity - currentQuantity;

				// Gold is priced by a base conversion
				double goldConversion = entry.CurrencyStaticData.GoldConversion;

				// And also by an exponent.  1 of every resource is required, but the cost increases as the number you're missing increases
				double conversionExponent = entry.CurrencyStaticData.GoldConversionExponent;

				// An exponent of zero or below falls back to a linear price, so it never makes
				// every shortfall cost the same.
				if (conversionExponent <= 0.0)
				{
					// Just cost the base
					retVal = goldConversion * currencyShortfall;
				}
				else
				{
					// Example: a conversion of 2, exponent 1.5 and a shortfall of 100 cost 2 *
					// 100^1.5 = 2000 gold.
					retVal = goldConversion * Math.Pow(currencyShortfall, conversionExponent);
				}
			}

			// All done
			return retVal;
		}

		/// <summary>
		/// Overrides the ToString method to print out our JSON
		/// </summary>
		public override string ToString()
		{
			return JsonConvert.SerializeObject(this, Formatting.Indented);
		}
	}
}
