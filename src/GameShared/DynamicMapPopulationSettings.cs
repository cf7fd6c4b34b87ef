/*
 * Reads one row of population tuning from the DensitySettings sheet: level and density limits,
 * lists of level and density modifier IDs, and a density multiplier for each terrain type. The
 * attribute-driven base reader fills the worksheet fields first. ReadFromExcelWorksheet then
 * gathers every column whose header matches the DensityMod_ pattern and turns each one into a
 * terrain entry. GetDensityMultiplier only works once that read has run or the dictionary has been
 * deserialized.
 */
using System.Collections.Generic;
using GameShared.Map;
using Newtonsoft.Json;

namespace GameShared
{
	[JsonObject(MemberSerialization.OptIn)]
	[WorksheetExtraHeaders(DENSITY_MODS)]
	public class DynamicMapPopulationSettings : StaticDataObject
	{
		/// <summary>
		/// One pattern is shared by the extra-headers attribute and both collection reads, so
		/// DensityMod_ columns are accepted by the reader and later gathered together.
		/// </summary>
		private const string DENSITY_MODS = "{{DensityMod_.*}}";
		[JsonProperty]
		[WorksheetField] public string Writer { get; private set; }

		/// <summary>
		/// Include makes a zero variance get written to JSON even where default values would
		/// otherwise be skipped.
		/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
		[WorksheetField] public int LevelVariance { get; private set; }

		[JsonProperty]
		[WorksheetField] public float MaxLevel { get; private set; }

		[JsonProperty]
		[WorksheetField(regexPattern:@"{{LevelModifier\d+}}")] public List<DataID> LevelModifiers { get; private set; }

		[JsonProperty]
		[WorksheetField] public float MaxDensity { get; private set; }

		[JsonProperty]
		[WorksheetField(regexPattern:@"{{DensityModifier\d+}}")] public List<DataID> DensityModifiers { get; private set; }

		private Dictionary<TerrainType, float> m_densityMultiplierByTerrainType = new Dictionary<TerrainType, float>();

		/// <summary>
		/// The property is private, but JsonProperty under opt-in serialization still writes and
		/// restores the terrain multipliers.
		/// </summary>
		[JsonProperty]
		private Dictionary<TerrainType, float> DensityMultiplierByTerrainType 
		{
			get { return m_densityMultiplierByTerrainType; }
			set { m_densityMultiplierByTerrainType = value; } 
		}

		public override string MainSheet
		{
			get { return "DensitySettings"; }
		}

		public float GetDensityMultiplier(TerrainType type)
		{
			// Throws KeyNotFoundException for a terrain type that had no DensityMod_ column.
			return m_densityMultiplierByTerrainType[type];
		}

		public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
		{
			base.ReadFromExcelWorksheet(reader, ec);

			List<string> headers = reader.GetHeaderCollection(DENSITY_MODS);
			List<float> multipliers = reader.GetCollection<float>(DENSITY_MODS, false);

			// Headers and values are paired by index, so both collections must list the columns in
			// the same order. A header DensityMod_X yields the name X, which must match a
			// TerrainType member exactly; Enum.Parse here is case-sensitive and throws on an
			// unknown name.
			for (int i = 0; i < multipliers.Count; i++)
			{
				string terrainTypeName = headers[i].Substring("DensityMod_".Length);
				TerrainType terrainType = (TerrainType)System.Enum.Parse(typeof(TerrainType), terrainTypeName);
				DensityMultiplierByTerrainType[terrainType] = multipliers[i];
			}
		}

		public override void Verify(ErrorCollector ec)
		{
			base.Verify(ec);
		}
	}
}
