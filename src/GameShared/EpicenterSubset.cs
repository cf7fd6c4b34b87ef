/*
 * Groups the epicenters from one row of Sheet1, pairing each epicenter ID with its falloff
 * distance and starting multiplier. Three regex-matched column families are read into dictionaries
 * keyed by int. ReadFromExcelWorksheet joins them on that key into Data, the only serialized
 * member. Verify then checks that every kept epicenter exists in the epicenter metadata table.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	public class EpicenterSubset : StaticDataObject
	{
		/// <summary>
		/// These staging dictionaries are not marked JsonProperty, so they are dropped on
		/// serialization and only Data survives.
		/// </summary>
		[WorksheetField(regexPattern:@"{{Epicenter(.*)}}")]
		Dictionary<int, DataID> Epicenters { get; set; }
		[WorksheetField(regexPattern:@"{{FalloffDistance(.*)}}")]
		Dictionary<int, float> falloffDistances { get; set; }
		[WorksheetField(regexPattern:@"{{StartingMultiplier(.*)}}")]
		Dictionary<int, float> startingMultipliers { get; set; }

		[JsonProperty]
		public Dictionary<DataID, EpicenterData> Data { get; private set; }

		public IEnumerable<DataID> GetAllEpicenterIDs()
		{
			return Data.Keys;
		}

		public struct EpicenterData
		{
			[JsonProperty]
			public float Falloff { get; private set; }
			[JsonProperty]
			public float StartingMultiplier { get; private set; }

			public EpicenterData(float falloff, float startMult)
			{
				Falloff = falloff;
				StartingMultiplier = startMult;
			}
		}

		public override string MainSheet
		{
			get
			{
				return "Sheet1";
			}
		}

		public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
		{
			base.ReadFromExcelWorksheet(reader, ec);

			var data = new Dictionary<DataID, EpicenterData>();
			foreach(var epiKvp in Epicenters)
			{
				int col = epiKvp.Key;
				// Empty epicenter slots are skipped without logging an error.
				if (epiKvp.Value == DataID.Invalid)
					continue;

				try
				{
					// Both values must be positive; a zero or negative value logs an error and
					// leaves that epicenter out of Data.
					if(falloffDistances[col] <= 0)
						ec.Add($"Error in falloff distance for {Epicenters[col]} in subset row {reader.CurrentRow}");
					else if(startingMultipliers[col] <= 0)
						ec.Add($"Error in starting multiplier for {Epicenters[col]} in subset row {reader.CurrentRow}");
					else
						data.Add(epiKvp.Value, new EpicenterData(falloffDistances[col], startingMultipliers[col]));
				}
				catch (Exception e)
				{
					// This catch handles a falloff or multiplier missing for this key, and an
					// epicenter ID listed twice, since Add rejects duplicates. Each is logged with
					// the key instead of aborting the row.
					ec.Add($"Error at {col}: {e}");
				}
			}
			Data = data;
		}

		public override void Verify(ErrorCollector ec)
		{
			base.Verify(ec);

			var epiTable = StaticDataProvider.Get<DynamicNodeEpicenterMetadataTable>();
			foreach(DataID did in GetAllEpicenterIDs())
			{
				if(epiTable.Get(did) == null)
					ec.Add($"[{did.Name}] does not exist in DynamicNodeEpicenterMetadataTable");
			}
		}
	}
}
