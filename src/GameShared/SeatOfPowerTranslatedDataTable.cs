/*
 * Builds a map from seat-of-power metadata IDs to the map rectangles of matching POI objects and
 * writes it to a JSON file. The data-table constructor runs the POI query, waits for it and then
 * serializes. The passthrough class loads a POI layer first and constructs the table once the
 * layer is ready, so its visible effect is the written file.
 */
using System.Collections.Generic;
using System.IO;
using Turbine;
using Turbine.Threading.Deferrable;
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class SeatOfPowerTranslatedDataTable : ISimpleStaticDataTable   
    {
        private const string FILEPATH = "Assets\\SharedData\\Combat\\MapGeneration\\SeatOfPowerTranslatedDataTable.json";

        private SeatOfPowerTable m_seatOfPowerTable;
        private Map.IMapLayer m_LoadedLayer;

        /// <summary>
        /// Only this dictionary is serialized, through the opt-in property below, so the file holds
        /// just the ID-to-rectangle entries.
        /// </summary>
        private Dictionary<long, Map.MapRectWithInts> m_seatOfPowerInstances;

        [JsonProperty] public Dictionary<long, Map.MapRectWithInts> SeatOfPowerInstances { get { return m_seatOfPowerInstances; } private set { m_seatOfPowerInstances = value; } }

        // Special constructor needed to support deserialization
        public SeatOfPowerTranslatedDataTable() { }

        public SeatOfPowerTranslatedDataTable(Map.PoiMapLayer loadedLayer, SeatOfPowerTable seatsOfPower, string folderPath = "")
        {
            string fullFilePath = Path.Combine(folderPath, FILEPATH);

            SeatOfPowerInstances = new Dictionary<long, Map.MapRectWithInts>();
            m_LoadedLayer = loadedLayer;
            m_seatOfPowerTable = seatsOfPower;

            var promise = GenerateJSON();
            // Spins until the query finishes so the dictionary is filled before WriteJson runs;
            // with an empty folderPath the file lands at the relative FILEPATH.
            while (!promise.IsCompleted) { }
            WriteJson(fullFilePath);
        }

        public bool TryGetRect(long id, out Map.MapRect rect)
        {
            if (SeatOfPowerInstances.TryGetValue(id, out Map.MapRectWithInts rectWithInt))
            {
                rect = rectWithInt.Rect;
                return true;
            }
            rect = default(Map.MapRect);
            return false;
        }

        public IPromise GenerateJSON()
        {
            // Queries every object inside the layer's full extents and ignores POIs whose TypeID
            // is not in the seat-of-power table. Each match is keyed by its metadata DID, so two
            // POIs resolving to the same DID make Dictionary.Add throw.
            return m_LoadedLayer.GetObjectsInAreaDeferred(m_LoadedLayer.Extents, null).Then((objects) => {
                foreach (Map.PoiObject poi in objects)
                {
                    if(m_seatOfPowerTable.TryGet(poi.TypeID, out SeatOfPowerMetadata seatMetadata))
                    {
                        SeatOfPowerInstances.Add(seatMetadata.DID, new Map.MapRectWithInts(poi.Extents));;
                    }
                }
            });
        }

        public void WriteJson(string writePath)
        {
            using (FileStream fs = File.Create(writePath))
            {
                JsonUtils.Serialize(this, fs, true);
            }
        }

        public void Verify(ErrorCollector ec)
        {
        }
    }

    public class SeatOfPowerTranslatedTablePassthrough
    {
       public SeatOfPowerTranslatedTablePassthrough(SeatOfPowerTable table, string folderPath)
        {
            // The folder passed in is moved up two directory levels before the POI layer is loaded
            // from it.
            folderPath = new DirectoryInfo(folderPath).Parent.Parent.FullName;

            if (MapLayerLoader.TryLoadMapLayer(Map.MapLayerType.Poi, out IPromise<Map.IMapLayer> promise, folderPath))
            {
                promise.Then((loadedLayer) =>
                {
                    new SeatOfPowerTranslatedDataTable((Map.PoiMapLayer)loadedLayer, table, folderPath);
                });
            }
        }

        public SeatOfPowerTranslatedTablePassthrough(Map.PoiMapLayer layer)
        {
            var promise = layer.LoadDeferred(layer.Extents);
            // Uses the globally registered SeatOfPowerTable and the default folder path.
            promise.Then(() => new SeatOfPowerTranslatedDataTable(layer, StaticDataProvider.Get<SeatOfPowerTable>()));
        }
    }
}
