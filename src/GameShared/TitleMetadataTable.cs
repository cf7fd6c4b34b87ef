/*
 * Holds display and buff data for each title read from worksheet rows. This covers names, icons,
 * description, power, and two dictionaries of title and owner buff values keyed by property ID.
 * Icon getters fall back to the reserved fallback title's icons when the named asset is missing.
 * TitleMetadataTable looks titles up by ID and either returns false or throws when one is absent.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	[WorksheetExtraHeaders("{{Title Buff Property\\d+}}", "{{Title Buff Value\\d+}}", "{{Owner Buff\\d+}}", "{{Owner Buff Value\\d+}}")]
	public class TitleMetadata : StaticDataObject
	{
		private const string TITLE_BUFF_PROPERTIES	= @"{{Title Buff Property\d+}}";
		private const string TITLE_BUFF_VALUES = @"{{Title Buff Value\d+}}";
		private const string OWNER_BUFF_PROPERTIES	= @"{{Owner Buff\d+}}";
		private const string OWNER_BUFF_VALUES = @"{{Owner Buff Value\d+}}";
		
		public override string ToString()
		{
			// The text form is the object's JSON serialization.
			return JsonUtils.Serialize(this);
		}

		#region implemented abstract members of StaticDataObject
		public override string MainSheet
		{
			get
			{
				return "Main";
			}
		}
		#endregion

		/// <summary>
		/// TitleID is simply this object's DID.
		/// </summary>
		public DataID TitleID
		{
			get
			{
				return this.DID;
			}
		}

		[JsonProperty]
		[WorksheetField("Seat", false)]
		public DataID SeatOfPowerID	{ get; private set;	}

		[JsonProperty]
		[WorksheetField("Friendly Name Male", false)]
		public string FriendlyMaleName { get; private set; }
		
		[JsonProperty]
		[WorksheetField("Friendly Name Female", false)]
		public string FriendlyFemaleName { get; private set; }

		[JsonProperty("IconSmall")]
		[WorksheetField("Icon Small", false)]
		public string IconSmallName { get; private set; }
		public string IconSmall
		{
			get
			{
				// If IconSmallName has no asset, the name stored on the reserved fallback entry is
				// returned as is, without an asset check of its own.
				return AssetUtils.HasAsset(IconSmallName) ? IconSmallName : StaticDataProvider.Get<TitleMetadataTable>().Get((long)ReservedDataID.FallbackSoPTitle).IconSmallName;
			}
		}

		[JsonProperty("IconLarge")]
		[WorksheetField("Icon Large", false)]
		public string IconLargeName { get; private set; }
		public string IconLarge
		{
			get
			{
				// Same fallback rule as IconSmall.
				return AssetUtils.HasAsset(IconLargeName) ? IconLargeName : StaticDataProvider.Get<TitleMetadataTable>().Get((long)ReservedDataID.FallbackSoPTitle).IconLargeName;
			}
		}

		[JsonProperty]
		[WorksheetField]
		public string Description { get; private set; }

		private Dictionary<DataID, float> m_TitleBuffs;
		[JsonProperty]
		public Dictionary<DataID, float> TitleBuffs
		{
			get
			{
				return m_TitleBuffs;
			}
			private set
			{
				m_TitleBuffs = value;
			}
		}

		private Dictionary<DataID, float> m_OwnerBuffs;
		[JsonProperty]
		public Dictionary<DataID, float> OwnerBuffs
		{
			get
			{
				return m_OwnerBuffs;
			}
			private set
			{
				m_OwnerBuffs = value;
			}
		}

		[JsonProperty]
		[WorksheetField]
		public double Power 			{ get; private set;	}

		/// <summary>
		/// Owner buffs are read before title buffs. Each property name is paired with the value at
		/// the same position, so the value collection must hold at least as many entries as the
		/// property collection, and a property named twice makes Dictionary.Add throw.
		/// </summary>
		public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
		{
			base.ReadFromExcelWorksheet(reader, ec);

			var ownerBuffs = reader.GetCollection<string>(OWNER_BUFF_PROPERTIES, true);
			var ownerBuffVals = reader.GetCollection<float>(OWNER_BUFF_VALUES, true);
			
			var ownerBuffsDict = new Dictionary<DataID, float>();
			for(int i = 0; i < ownerBuffs.Count; ++i)
			{
				ownerBuffsDict.Add(DataID.GetOrCreate(ownerBuffs[i]), ownerBuffVals[i]);
			}
			// Each read replaces the dictionaries rather than merging into them.
			this.OwnerBuffs = ownerBuffsDict;

			var buffs = reader.GetCollection<string>(TITLE_BUFF_PROPERTIES, true);
			var buffVals = reader.GetCollection<float>(TITLE_BUFF_VALUES, true);
			
			var buffsDict = new Dictionary<DataID, float>();
			for(int i = 0; i < buffs.Count; ++i)
			{
				buffsDict.Add(DataID.GetOrCreate(buffs[i]), buffVals[i]);
			}
			this.TitleBuffs = buffsDict;
		}
	}

	[JsonObject(MemberSerialization.OptIn)]
	[WorksheetExtraImporters(typeof(TitleProgressionTable), typeof(TitlePropertyModderTable), typeof(TitlePowerTable))]
	public class TitleMetadataTable : StaticDataObjectTable<TitleMetadata>, IAssetBundleManifestGenerator
	{
		public bool TryGetMetadata(DataID titleID, out TitleMetadata result)
		{
			return Objects.TryGetValue(titleID, out result);
		}

		public TitleMetadata GetObjectMetadata(DataID objID)
		{
			TitleMetadata result;
			if (!TryGetMetadata(objID, out result))
			{
				// Unlike TryGetMetadata, an unknown ID is an error here, and the ID appears in the
				// message.
				throw new Exception("Error: Unknown Object: " + objID);
			}
			return result;
		}

		public override void Verify(ErrorCollector ec)
		{
			base.Verify(ec);
		}
	}
}
