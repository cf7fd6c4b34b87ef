/*
 * Defines a seat of power from the Main sheet: display flags, names, linked region, camp, prefabs,
 * ownership rules, kingdom placement, and star and influence values. Most fields come from
 * attributed columns. ReadFromExcelWorksheet then gathers the bestowable title columns and derives
 * three buff IDs from the row's own name. Verify requires a kingdom present in
 * KingdomMetaDataTable and looks the banner up in BannerHouseTable. GetAssetsForBundling hands the
 * shield prefab to the generated shields bundle.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	[WorksheetExtraHeaders(BESTOWABLE_TITLES)]
	public class SeatOfPowerMetadata : StaticDataObject, IAssetBundleManifestGeneratorEntry
	{
		/// <summary>
		/// Matches any column whose header begins with Bestowable Titles; all such columns are read
		/// as one list in ReadFromExcelWorksheet.
		/// </summary>
		private const string BESTOWABLE_TITLES = "{{Bestowable Titles.*}}";
		public override string MainSheet { get { return "Main"; } }

		[JsonProperty]
		[WorksheetField("Enabled")] public bool Enabled { get; private set; }

		[JsonProperty]
		[WorksheetField("Interactable on Map")] public bool InteractableOnMap { get; private set; }

		[JsonProperty]
		[WorksheetField("Display in SoP List")] public bool DisplayInSoPList { get; private set; }

		[JsonProperty]
		[WorksheetField("Display on Kingdom Map")] public bool DisplayOnKingdomMap { get; private set; }

		[JsonProperty]
		[WorksheetField("Friendly Name")] public string FriendlyName { get; private set; }

		[JsonProperty]
		[WorksheetField] public string Description { get; private set; }

		[JsonProperty]
		[WorksheetField("Region Reference")] public DataID RegionReference { get; private set; }

		[JsonProperty]
		[WorksheetField("UI Element")] public DataID UIElement { get; private set; }

		[JsonProperty]
		[WorksheetField("Required Allegiance Branch Size")] public int RequiredAllegianceSize { get; private set; }

		[JsonProperty]
		[WorksheetField("NPC Camp")] public DataID NPCCamp { get; private set; }

		[JsonProperty]
		[WorksheetField] public DataID Prefab { get; private set; }

		/// <summary>
		/// This bundle name is the same one GetAssetsForBundling uses for the shield prefab.
		/// </summary>
		[JsonProperty]
		[AssetBundle("GeneratedSoPShields")]
		[WorksheetField("Shield Prefab")] public DataID ShieldPrefab { get; private set; }

		[JsonProperty]
		[WorksheetField("Owner Name")] public string OwnerName { get; private set; }

		[JsonProperty]
		[WorksheetField("Default Level")] public int DefaultLevel { get; private set; }

		[JsonProperty]
		[WorksheetField("Banner")] public DataID Banner { get; private set; }

		[JsonProperty]
		[WorksheetField("Disabled Prefab")] public string DisabledPrefab { get; private set; }

		[JsonProperty]
		[WorksheetField("Owner Title")] public DataID OwnerTitle { get; private set; }

		/// <summary>
		/// Filled only by ReadFromExcelWorksheet or by deserialization; it stays null until one of
		/// them runs.
		/// </summary>
		private List<DataID> m_bestowableTitles;
		[JsonProperty]
		public List<DataID> BestowableTitles
		{
			get { return m_bestowableTitles; }
			private set { m_bestowableTitles = value; }
		}

		[JsonProperty]
		public DataID RegionNonOwnerBuffs { get; private set; }

		[JsonProperty]
		public DataID RegionOwnerBuffs { get; private set; }

		[JsonProperty]
		public DataID InsuffFollowerDebuff { get; private set; }

		[JsonProperty]
		[WorksheetField("Abdication bubble")] public float AbdicationBubbleDuration { get; private set; }

		[JsonProperty]
		[WorksheetField("Abdication Cooldown")] public float AbdicationCooldownDuration { get; private set; }

		[JsonProperty]
		[WorksheetField] public string Image { get; private set; }

		[JsonProperty]
		[WorksheetField] public DataID Kingdom { get; private set; }

		[JsonProperty]
		[WorksheetField("Kingdom Sprite")] public string KingdomMapIcon { get; private set; }

		[JsonProperty]
		[WorksheetField("Kingdom Zoom Level")] public int KingdomMapZoomLevel { get; private set; }

		/// <summary>
		/// Reads always return 0 and the setter discards the sheet value. The fractional count
		/// comes from the separate Star Count Actual column.
		/// </summary>
		[JsonProperty]
		[WorksheetField("Star Count")]
		public int StarCount { get { return 0; } private set { } }

		[JsonProperty]
		[WorksheetField("Star Count Actual")] public float StarCountActual { get; private set; }

		[JsonProperty]
		[WorksheetField("Influence Tier")] public int InfluenceTier { get; private set; }

		[JsonProperty]
		[WorksheetField] public string Thumbnail { get; private set; }
		public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
		{
			base.ReadFromExcelWorksheet(reader, ec);

			// Each matched cell's text becomes a DataID in column order, created if it is not yet
			// registered.
			List<string> titleIdentifiers = reader.GetCollection<string>(BESTOWABLE_TITLES, true);
			List<DataID> bestowedTitles = new List<DataID>();
			for(int i = 0; i < titleIdentifiers.Count; i++)
			{
				bestowedTitles.Add(DataID.GetOrCreate(titleIdentifiers[i]));
			}
			BestowableTitles = bestowedTitles;

			// These IDs are derived from the row name and not from any column. For example, a seat
			// named Keep gets KeepRegionNonOwnerBuffs, KeepRegionOwnerBuffs and
			// KeepInsuffFollowerDebuffs; the last suffix is plural, unlike the property name.
			RegionNonOwnerBuffs = DataID.GetOrCreate(DID.Name + "RegionNonOwnerBuffs");
			RegionOwnerBuffs = DataID.GetOrCreate(DID.Name + "RegionOwnerBuffs");
			InsuffFollowerDebuff = DataID.GetOrCreate(DID.Name + "InsuffFollowerDebuffs");
		}

		public override void Verify(ErrorCollector ec)
		{
			base.Verify(ec);

			// A missing kingdom is reported without a lookup; otherwise the kingdom must exist in
			// its table.
			if(Kingdom.Equals(DataID.Invalid))
			{
				ec.Add("Must have a kingdom defined");
			}
			else
			{
				KingdomMetaDataTable kingdomMetaTable = StaticDataProvider.Get<KingdomMetaDataTable>();
				KingdomMetaData metaData = kingdomMetaTable.Get(Kingdom);
				if(metaData == null)
				{
					ec.Add(string.Format("[{0}] is not in the KindgomMetaDataTable", Kingdom.Name));
				}
			}

			if(Banner.Equals(DataID.Invalid))
			{
				ec.Add("Seats of Power require a defined house banner");
			}

			BannerHouseTable houseBannerTable = StaticDataProvider.Get<BannerHouseTable>();
			if(houseBannerTable.Get(Banner) == null)
			{
				ec.Add(string.Format("[{0}] is not in the Banner House Table", Banner.Name));
			}
		}

		/// <summary>
		/// Returns a single pair: the shield prefab's name mapped to the GeneratedSoPShields
		/// bundle.
		/// </summary>
		public IEnumerable<KeyValuePair<string, string>> GetAssetsForBundling()
		{
			List<KeyValuePair<string, string>> fileAssetPairs = new List<KeyValuePair<string, string>>();

			fileAssetPairs.Add(new KeyValuePair<string, string>(ShieldPrefab.Name, "GeneratedSoPShields"));

			return fileAssetPairs;
		}
	}
}
