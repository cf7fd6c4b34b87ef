using Newtonsoft.Json;
using System.Collections.Generic;

namespace GameShared
{
	/// <summary>
	/// Item data table. Verify requires the Gold item in the wallet bag and a fixed set of reserved
	/// items to be present.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	[WorksheetExtraImporters(new[]{
		typeof(PropertyModderTable), 
		typeof(SoundAssociationTable),
		typeof(GearPowerTable),
	})]
	public class ItemTable : StaticDataObjectTable<Item>, IAssetBundleManifestGenerator
	{
		/// <summary>
		/// Simple helper function to get all items for items gained.
		/// </summary>
		public List<Item> GetAllItemsForItemGain()
		{
			// Each lookup below is a linear scan over every item and returns a new list, empty
			// when nothing matches.
			List<Item> outItems = new List<Item>();
			foreach(Item item in Objects.Values)
			{
				// insert item as necessary
				if(item.ItemGained != null)
				{
					outItems.Add(item);
				}
			}
			return outItems;
		}

		/// <summary>
		/// Simple helper function to get all items for items gained.
		/// </summary>
		public List<Item> GetAllItemsForItemGain(DataID itemId)
		{
			List<Item> outItems = new List<Item>();
			foreach(Item item in Objects.Values)
			{
				// insert item as necessary
				if(item.ItemGained != null
				&& item.ItemGained.Item.Equals(itemId))
				{
					outItems.Add(item);
				}
			}
			return outItems;
		}

		/// <summary>
		/// Simple helper function to get all items for items gained from a particular temp slot.
		/// </summary>
		public List<Item> GetAllItemsForItemGainInTempSlot(DataID itemId, int slot)
		{
			List<Item> outItems = new List<Item>();
			foreach(Item item in Objects.Values)
			{
				// insert item as necessary
				if(item.ItemGained != null
				&& item.ItemGained.Item.Equals(itemId)
				&& item.TempItemGainedSlot == slot)
				{
					outItems.Add(item);
				}
			}
			return outItems;
		}

		/// <summary>
		/// Simple helper functino to get all items that give a specific boost.
		/// </summary>
		public List<Item> GetAllItemsForBoostGranted(DataID boostId)
		{
			List<Item> outItems = new List<Item>();
			foreach(Item item in Objects.Values)
			{
				// insert item as necessary
				if(item.BoostGranted.Equals(boostId))
				{
					outItems.Add(item);
				}
			}
			return outItems;
		}

		/// <summary>
		/// Simple helper to get all items for a particular equipment slot
		/// </summary>
		public List<Item> GetAllItemsForEquipmentSlot(DataID slot)
		{
			List<Item> outItems = new List<Item>();
			foreach(Item item in Objects.Values)
			{
				// insert item as necessary
				if(item.EquipmentSlot.Equals(slot))
				{
					outItems.Add(item);
				}
			}
			return outItems;
		}

		/// <summary>
		/// Simple helper to get all items for a particular speed up item type
		/// </summary>
		public List<Item> GetAllItemsForSpeedupType(DataID type)
		{
			List<Item> outItems = new List<Item>();
			foreach(Item item in Objects.Values)
			{
				// insert item as necessary
				if(item.SpeedupType.Equals(type))
				{
					outItems.Add(item);
				}
			}
			return outItems;
		}

		/// <summary>
		/// Simple helper to get all items for a particular item type
		/// </summary>
		public List<Item> GetAllItemsForItemType(string itemType)
		{
			List<Item> outItems = new List<Item>();
			foreach(Item item in Objects.Values)
			{
				// insert item as necessary
				if(item.ItemType != null && item.ItemType == itemType)
				{
					outItems.Add(item);
				}
			}
			return outItems;
		}

		public override void Verify(ErrorCollector ec)
		{
			base.Verify(ec);

			Item gold = null;
			// A missing Gold item is reported once and the bag check is skipped, since there is no
			// item to inspect.
			if (!Objects.TryGetValue(ReservedDataID.CurrencyGold.ID, out gold))
			{
				ec.Add(string.Format("Item Table must contain the Gold item [{0}]", ReservedDataID.CurrencyGold.Name));
			}
			else
			{
				if (gold.DefaultBag != ReservedDataID.WalletBag)
				{
					ec.Add(string.Format("[{0}] must be in the [{1}] bag. It is instead in [{2}] bag.", gold.DID.Name, "wallet", gold.DefaultBag.Name));
				}
			}

			// These reserved items must exist in the table; each missing one adds its own error.
			// AvatarChange is not in this list.
			List<DataID> denyItems = new List<DataID>{ReservedDataID.RandomTeleportItem, ReservedDataID.AdvancedTeleportItem, ReservedDataID.BannerChange, ReservedDataID.NameChange, ReservedDataID.AllegianceTagChange};
			foreach (var eachDataId in denyItems)
			{
				if (!Objects.ContainsKey(eachDataId.ID))
				{
					ec.Add(string.Format("Item Table must contain [{0}]", eachDataId.Name));
				}			
			}
		}
	}
}
