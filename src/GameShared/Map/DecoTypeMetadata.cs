/*
 * Describes one decoration type: its placer, constraint and density modifier IDs, generation
 * priority, a density per terrain type, and the objects filed under it. ReadFromExcelWorksheet
 * fills the terrain densities and the two ID sets from the extra header columns matched by the
 * patterns declared on the class. Objects arrive later through AddDecoObject and are looked up by
 * ID.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using GameShared.Map;



namespace GameShared.Map
{
    [JsonObject(MemberSerialization.OptIn)]
    [WorksheetExtraHeaders(DENSITY_MODS, DENSITY_MULTIPLIERS, CONSTRAINTS)]
    public class DecoTypeMetadata : StaticDataObject
    {
        /// <summary>
        /// These header patterns go both to WorksheetExtraHeaders and to the reader calls that pick
        /// out the variable columns.
        /// </summary>
        private const string DENSITY_MODS = "{{DensityMod_.*}}";
        private const string DENSITY_MULTIPLIERS = "{{DensityMultiplier.*}}";
        private const string CONSTRAINTS = "{{Constraint.*}}";
        [JsonProperty]
        [WorksheetField()]
        public DataID Placer { get; private set; }
        [JsonProperty]
        public HashSet<DataID> DensityModifiers { get; private set; }
        [JsonProperty]
        public HashSet<DataID> Constraints { get; private set; }
        //This says in what order object ids should be assigned;
        //Lower number = lower priority = overwritten by higher numbers
        [JsonProperty]
        [WorksheetField()]
        public int GenerationPriority { get; private set; }

        /// <summary>
        /// Private but marked JsonProperty so the per-terrain densities are serialized; the backing
        /// field starts as an empty dictionary so it is not null before any read.
        /// </summary>
        [JsonProperty]
        private Dictionary<TerrainType, float> DensityByTerrainType
        {
            get { return m_densityByTerrainType; }
            set { m_densityByTerrainType = value; }
        }
        private Dictionary<TerrainType, float> m_densityByTerrainType = new Dictionary<TerrainType, float>();

        [JsonProperty]
        private Dictionary<DataID, DecoObjectMetadata> DecoObjects { get { return m_decoObjects; } set { m_decoObjects = value; } }

        private Dictionary<DataID, DecoObjectMetadata> m_decoObjects = new Dictionary<DataID, DecoObjectMetadata>();

        public override string MainSheet { get { return "ObjectTypes"; } }

        public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
        {
            base.ReadFromExcelWorksheet(reader, ec);

            List<string> densityModRawHeaders = reader.GetHeaderCollection(DENSITY_MODS);
            List<float> densityModsFound = reader.GetCollection<float>(DENSITY_MODS);
            for(int terrainIndex = 0; terrainIndex < densityModsFound.Count; ++terrainIndex)
            {
                // Headers and values are paired by index. A header DensityMod_X yields the name X,
                // which Enum.Parse must match as a TerrainType name, or the row fails with this
                // type's name in the message.
                string terrainName = densityModRawHeaders[terrainIndex].Substring("DensityMod_".Length);
                try
                {
                    TerrainType type = (TerrainType)Enum.Parse(typeof(TerrainType), terrainName);
                    // Assigning through the indexer lets a later column for the same terrain
                    // overwrite an earlier one instead of throwing.
                    DensityByTerrainType[type] = densityModsFound[terrainIndex];
                }
                catch(Exception e)
                {
                    throw new Exception(string.Format("Error: Invalid terrain type: {0} on object {1}", terrainName, DID.Name), e);
                }
            }
            List<string> constraintsFound = reader.GetCollection<string>(CONSTRAINTS, true);
            // Duplicate names collapse in the HashSet; GetOrCreate yields an ID even for a name
            // not seen before.
            HashSet<DataID> constraintsSet = new HashSet<DataID>();
            foreach(string constraintName in constraintsFound)
            {
                constraintsSet.Add(DataID.GetOrCreate(constraintName));
            }
            this.Constraints = constraintsSet;

            // The DensityMultiplier columns are what fill DensityModifiers.
            List<string> densityMultipliersFound = reader.GetCollection<string>(DENSITY_MULTIPLIERS, true);
            HashSet<DataID> densityMultipliersSet = new HashSet<DataID>();
            foreach(string multiplierName in densityMultipliersFound)
            {
                densityMultipliersSet.Add(DataID.GetOrCreate(multiplierName));
            }
            this.DensityModifiers = densityMultipliersSet;
        }

        public void AddDecoObject(DecoObjectMetadata objectMetadata)
        {
            m_decoObjects.Add(objectMetadata.DID, objectMetadata);
        }

        public bool TryGetMetadata(DataID objectID, out DecoObjectMetadata result)
        {
            return m_decoObjects.TryGetValue(objectID, out result);
        }

        /// <summary>
        /// Returns the live key view, so objects must not be added while it is being enumerated.
        /// </summary>
        public IEnumerable<DataID> GetObjectIDs()
        {
            return m_decoObjects.Keys;
        }

        /// <summary>
        /// Throws KeyNotFoundException for a terrain that had no DensityMod column.
        /// </summary>
        public float GetDensity(TerrainType terrain)
        {
            return m_densityByTerrainType[terrain];
        }
    }
}
