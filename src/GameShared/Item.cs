/*
 * Defines one item's static data: display fields, sprites, speedup, boost and duration settings,
 * level and building requirements, and what using the item grants. ReadFromExcelWorksheet fills
 * ItemGained from two extra columns. Verify checks the row against every registered ItemType
 * service, the gold conversion settings, the offer sort priority and the required building. At run
 * time, Sprite falls back to the unknown item's sprite, HasLevel and HasSlot classify the item by
 * its default bag, and GetItemType resolves the ItemType string to a service object.
 */
using System;
using Newtonsoft.Json;
using GameShared;
using Turbine;

namespace GameShared
{
	[JsonObject (MemberSerialization.OptIn)]
	[WorksheetExtraHeaders ("Item Gained DID", "Item Gained Quantity")]
	public class Item : StaticDataObject
	{
		private const string ITEMGAINDID = "Item Gained DID";
		private const string ITEMGAINQUANTITY = "Item Gained Quantity";

		public Item()
		{
		}

		[JsonProperty]
		[WorksheetField()]
		public string Name { get; private set; }

		[JsonProperty]
		[WorksheetField ("Item Type")]
		public string ItemType { get; private set; }

		[JsonProperty]
		[WorksheetField()]
		public string Description { get; private set; }

        [JsonProperty]
        [WorksheetField("Gold Conversion Rate")]
        public float GoldConversion { get; private set; }

        [JsonProperty]
        [WorksheetField("Gold Conversion Exponent", true)]
        public float GoldConversionExponent { get; private set; }

        [JsonProperty]
		[WorksheetField()]
		public DataID SpeedupType { get; private set; }

		[JsonProperty]
		[WorksheetField()]
		public int SpeedupAmount { get; private set; }

		[JsonProperty]
		[WorksheetField()]
		public int Quality { get; private set; }

		[JsonProperty("Sprite")]
		[WorksheetField("Sprite")]
		public string SpriteName { get; private set; }

		[JsonProperty]
		[WorksheetField("HarvestSprite", true)]
		public string SpriteHarvestName { get; private set; }

		/// <summary>
		/// Returns SpriteName only when that asset exists; otherwise it uses the sprite of the
		/// ReservedDataID.UnknownItem entry in the ItemTable.
		/// </summary>
		public string Sprite 
		{ 
			get 
			{ 
				if (AssetUtils.HasAsset (SpriteName)) 
					return SpriteName;
				else 
					return StaticDataProvider.Get<ItemTable> ().Get ((long)ReservedDataID.UnknownItem).SpriteName;
			}
		}

		[JsonProperty ]
        [WorksheetField()]
        public string SpriteOverlay { get; private set; }

        [JsonProperty]
        [WorksheetField("Sort Priority")]
        public int SortPriority { get; private set; }

        /// <summary>
        /// Nullable, so an unset value stays distinct from 0; Verify rejects an explicit 0.
        /// </summary>
        [JsonProperty]
		[WorksheetField("Offer Sort Priority", true)]
		public int? OfferSortPriority { get; private set; }

		[JsonProperty]
		[WorksheetField("Single Use Enforced", true)]
		public bool SingleUseEnforced { get; private set; }

		[JsonProperty]
		[WorksheetField("Use Confirmed", true)]
		public bool UseConfirmed { get; private set; }

		[JsonProperty]
		[WorksheetField()]
		public string CollectionPrefab { get; private set; }

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		[WorksheetField()]
		public string RewardPrefab { get; private set; }

		[JsonProperty]
		[WorksheetField("Default Bag")]
		public DataID DefaultBag { get; set; }

		[JsonProperty]
		[WorksheetField("Equipment Slot")]
		public DataID EquipmentSlot { get; set; }

		[JsonProperty]
		[WorksheetField("Required Castle Level")]
		public int? RequiredCastleLevel { get; private set; }

		[JsonProperty]
		[WorksheetField("Required Lord Level", true)]
		public int? RequiredLordLevel { get; private set; }

		/// <summary>
		/// Has no worksheet attribute; it is built in ReadFromExcelWorksheet from the Item Gained
		/// DID and Item Gained Quantity columns.
		/// </summary>
		[JsonProperty]
		public ItemQuantity ItemGained { get; set; }

		[JsonProperty]
		[WorksheetField("Temp Item Gained Slot", true)]
		public int TempItemGainedSlot { get; set; }

		[JsonProperty]
		[WorksheetField("Temp Item Gained Duration", true)]
		public long TempItemGainedDuration { get; set; }

		[JsonProperty]
		[WorksheetField("Reward DID")]
		public DataID RewardDID { get; set; }

		[JsonProperty]
		[WorksheetField()]
		public int Stamina { get; private set; }

		[JsonProperty]
		[WorksheetField("Required Building")]
		public string RequiredBuilding { get; private set; }

		[JsonProperty]
		[WorksheetField("Required Building Level")]
		public int RequiredBuildingLevel { get; private set; }

		[JsonProperty]
		[WorksheetField()]
		public DataID BoostBuilding { get; private set; }

		[JsonProperty]
		[WorksheetField()]
		public int BoostDuration { get; private set; }

		[JsonProperty]
		[WorksheetField("Boost Granted DID", true)]
		public DataID BoostGranted { get; private set; }

		[JsonProperty]
		[WorksheetField("Boost Granted Level", true)]
		public int BoostLevel { get; private set; }

		[JsonProperty]
		[WorksheetField("Recall Duration", true)]
		public int RecallDuration { get; private set; }

		[JsonProperty]
		[WorksheetField("Duration", true)]
		public int Duration { get; private set; }

		[JsonProperty]
		[WorksheetField("Shield Duration", true)]
		public int ShieldDuration { get; private set; }

        [JsonProperty]
        [WorksheetField()]
        public int Weight { get; set; }

		public override void Verify(ErrorCollector ec)
		{
			base.Verify(ec);

			// Every ItemType service checks this item. The service whose class name equals
			// ItemType checks that the item fits it, and each other service checks that it does
			// not, each reporting under its own class name.
			bool foundTypeMatch = false;
            foreach(ItemType itemType in ServiceProvider.Current.GetServices<ItemType>())
			{
				ErrorCollector callEc = ec.Call(string.Format("{0}", itemType.GetType().Name));
				if((!string.IsNullOrEmpty(ItemType) && itemType.GetType().Name.Equals(ItemType)))
				{
					foundTypeMatch = true;
					itemType.VerifyItemMatchesAction(this, callEc);
				}
				else
				{
					itemType.VerifyItemDoesNotMatchAction(this, callEc);
				}
			}

			// When a non-empty ItemType names no service, all available type names are listed
			// under the error so the mismatch can be spotted.
			if(!string.IsNullOrEmpty(ItemType) && !foundTypeMatch)
			{
				ErrorCollector callEc = ec.Call(string.Format("Found ItemType[{0}] which did not match any of our available types:", ItemType));
				foreach(var itemType in ServiceProvider.Current.GetServices<ItemType>())
				{
					callEc.Add(itemType.GetType().Name);
				}
			}
            
            // A gold conversion rate needs a positive exponent; an item with no rate may leave the
            // exponent at 0.
            if(GoldConversion > 0 && GoldConversionExponent <= 0)
            {
                ec.Add("Gold Conversion Exponent should be greater than zero if there is a Gold Conversion value set.");
            }

			if(OfferSortPriority.HasValue && OfferSortPriority.Value == 0)
			{
				ec.Add("Found manually entered value of 0 for Offer Sort Priority, which is reserved as the 'default' value for unentered sort priorities (causing them to get sorted to the bottom of the offer item list). Dana says don't do that.");
			}
		
			VerifyRequiredBuilding(ec);
		}

		private void VerifyRequiredBuilding(ErrorCollector ec)
		{
			if(string.IsNullOrEmpty(RequiredBuilding))
			{
				// Nothing to check
				return;
			}

			// The building name is turned into a data ID with GetOrCreate, and the name is
			// reported when the table has no entry for that ID.
			BuildingTable buildings = StaticDataProvider.Get<BuildingTable>();
			if(buildings.Get(DataID.GetOrCreate(RequiredBuilding)) == null)
			{
				ec.Add(string.Format("{0} is not a valid building!", RequiredBuilding));
			}
		}

		public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
		{
			base.ReadFromExcelWorksheet(reader, ec);

			// read the item gained
			string itemGainedDID = reader.GetString(ITEMGAINDID, "");
			// ItemGained is set only when a DID is given, and a missing quantity then becomes 0;
			// with no DID, ItemGained stays unset.
			if(!string.IsNullOrEmpty(itemGainedDID))
			{
				int itemGainedQuantity = reader.GetInt(ITEMGAINQUANTITY, 0);
				ItemGained = new ItemQuantity(DataID.GetOrCreate(itemGainedDID), itemGainedQuantity);
			}
		}

		/// <summary>
		/// Items whose default bag is the material or equipment bag count as having a level.
		/// </summary>
		public bool HasLevel()
		{
			if (ReservedDataID.MaterialBag == DefaultBag || ReservedDataID.EquipmentBag == DefaultBag)
				return true;

			return false;
		}

		/// <summary>
		/// Items whose default bag is the builder or researcher bag count as having a slot.
		/// </summary>
		public bool HasSlot()
		{
			if (ReservedDataID.BuilderBag == DefaultBag || ReservedDataID.ResearcherBag == DefaultBag)
				return true;

			return false;
		}

        public T GetItemType<T>() 
            where T : class, ItemType
        {
			if (ItemType == null)
				return null;

            // Resolves "GameShared." plus the ItemType string in the assembly that defines
            // ItemType; for example, a value of Speedup looks up GameShared.Speedup. Null comes
            // back when the class is not found or the registered service is not a T.
            Type type = typeof(ItemType).Assembly.GetType(string.Format("GameShared.{0}", this.ItemType));
            if(type == null)
                return null;

            return (ServiceProvider.Current.GetService(type) as T);
        }
	}
}
