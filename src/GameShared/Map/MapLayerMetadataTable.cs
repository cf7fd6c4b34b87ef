/*
 * Gathers per-layer metadata, keyed by layer type, into one table that can be loaded from several
 * files. Each loaded record is itself a table whose entries ProcessLoadedRecords merges into this
 * one.
 */
using System.Collections.Generic;
using Newtonsoft.Json;



namespace GameShared.Map
{
    [JsonObject(MemberSerialization.OptIn)]
    public class MapLayerMetadataTable : IMultiFileStaticDataTable
    {
        [JsonProperty]
        private Dictionary<MapLayerType, MapLayerMetadata> LayerMetadata { get; set; }

        #region ctors
        public MapLayerMetadataTable()
        {
            InitEmpty();
        }

        public MapLayerMetadataTable(Dictionary<MapLayerType, MapLayerMetadata> metadataSet)
        {
            // The dictionary must exist before AddAll copies entries into it.
            InitEmpty();
            AddAll(metadataSet);
        }

        private void InitEmpty()
        {
            LayerMetadata = new Dictionary<MapLayerType, MapLayerMetadata>();
        }
        #endregion

        #region IMultiFileStaticDataTable Members

        public string GetFolderName()
        {
            return "MapLayerMetadata";
        }

        /// <summary>
        /// Every record must be a MapLayerMetadataTable or the cast throws; a layer type that
        /// appears in two files makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public void ProcessLoadedRecords(IEnumerable<object> records)
        {
            foreach(object record in records)
            {
                MapLayerMetadataTable metadataTable = (MapLayerMetadataTable)record;
                AddAll(metadataTable.LayerMetadata);
            }
        }

        private void AddAll(Dictionary<MapLayerType, MapLayerMetadata> layers)
        {
            foreach(KeyValuePair<MapLayerType, MapLayerMetadata> pair in layers)
            {
                this.LayerMetadata.Add(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for an absent layer and InvalidCastException if the stored
        /// metadata is not a T.
        /// </summary>
        public T GetLayerMetadata<T>(MapLayerType layer) where T : MapLayerMetadata
        {
            return (T)LayerMetadata[layer];
        }

        public void Verify(ErrorCollector ec)
        {
        }

        #endregion
    }
}
