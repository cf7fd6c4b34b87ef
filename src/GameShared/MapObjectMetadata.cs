/*
 * Describes a placeable map object from the Data sheet: its prefab, footprint, editor filter,
 * optional indicator and effect prefabs, and an interactable box. The base reader fills the
 * attributed fields. ReadFromExcelWorksheet then parses the filter column and, for objects whose
 * name lacks deco, builds the box from four extra columns, logging each one that is blank.
 * GetAssetBundleInfo reports a prefab file and bundle only for decoration and transition point
 * objects, and the table merges those entries.
 */
using System.Collections.Generic;
using System.Globalization;
using GameShared.Map;
using Newtonsoft.Json;

namespace GameShared {
    [JsonObject(MemberSerialization.OptIn)]
    [WorksheetExtraHeaders(
        INTERACTABLE_OFFSET_X,
        INTERACTABLE_OFFSET_Y,
        INTERACTABLE_SIZE_X,
        INTERACTABLE_SIZE_Y,
        PREFAB_TYPE
    )]
    public class MapObjectMetadata : StaticDataObject {
        /// <summary>
        /// These headers are declared through WorksheetExtraHeaders so the reader accepts the
        /// columns, but they are read by hand below rather than through attributes.
        /// </summary>
        private const string INTERACTABLE_OFFSET_X = "Interactable Offset X";
        private const string INTERACTABLE_OFFSET_Y = "Interactable Offset Y";
        private const string INTERACTABLE_SIZE_X = "Interactable Size X";
        private const string INTERACTABLE_SIZE_Y = "Interactable Size Y";
        private const string PREFAB_TYPE = "Filter";

        public override string MainSheet {
            get {
                return "Data";
            }
        }

        [JsonProperty]
        [WorksheetField] public DataID PrefabName { get; private set; }

        [JsonProperty]
        [WorksheetField("X")] public int SizeX { get; private set; }

        [JsonProperty]
        [WorksheetField("Y")] public int SizeY { get; private set; }

        /// <summary>
        /// This property has no WorksheetField; it is set only in ReadFromExcelWorksheet, and
        /// Ignore leaves it out of JSON while it holds its default value.
        /// </summary>
        [JsonProperty("InteractableBox", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public MapRect InteractableBox { get; private set; }

        [JsonProperty]
        public MapEditorPrefabFilter Filter { get; private set; }

        [JsonProperty("LevelIndicatorPrefab", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [WorksheetField] public DataID LevelIndicatorPrefab { get; private set; }

        [JsonProperty("NameIndicatorPrefab", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [WorksheetField] public DataID NameIndicatorPrefab { get; private set; }

        [JsonProperty("BannerIndicatorPrefab", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [WorksheetField] public DataID BannerIndicatorPrefab { get; private set; }

        [JsonProperty("OnFirePrefab", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [WorksheetField] public DataID OnFirePrefab { get; private set; }

        [JsonProperty("AllegianceShieldPrefab", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [WorksheetField] public DataID AllegianceShieldPrefab { get; private set; }

        [JsonProperty("PeaceShieldPrefab", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [WorksheetField] public DataID PeaceShieldPrefab { get; private set; }

        public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec) {
            base.ReadFromExcelWorksheet(reader, ec);

            // The text is trimmed and parsed case-insensitively, so surrounding spaces or
            // different letter case still match; an unknown name throws from Enum.Parse.
            string type = reader.GetStringNotNull(PREFAB_TYPE).Trim();
            Filter = (MapEditorPrefabFilter)System.Enum.Parse(typeof(MapEditorPrefabFilter), type, true);

            // A case-sensitive substring test on the row's own ID; matching objects keep no
            // interactable box and skip all the checks below.
            if(DID.Name.Contains("deco")) {
                return;
            }
            // Interactable Box information
            string offsetXStr = reader.GetString(INTERACTABLE_OFFSET_X, "");
            string offsetYStr = reader.GetString(INTERACTABLE_OFFSET_Y, "");
            string sizeXStr = reader.GetString(INTERACTABLE_SIZE_X, "");
            string sizeYStr = reader.GetString(INTERACTABLE_SIZE_Y, "");

            // Set to true when any of the four values is blank. Each blank value gets its own
            // error, so a row missing all four reports four errors and builds no box.
            bool validData = false;
            if(string.IsNullOrEmpty(offsetXStr)) {
                validData = true;
                ec.Add($"Object {DID.Name} does not have a value for the Interactable offset X");
            }

            if(string.IsNullOrEmpty(offsetYStr)) {
                validData = true;
                ec.Add($"Object {DID.Name} does not have a value for the Interactable offset Y");
            }

            if(string.IsNullOrEmpty(sizeXStr)) {
                validData = true;
                ec.Add($"Object {DID.Name} does not have a value for the Interactable size X component");
            }

            if(string.IsNullOrEmpty(sizeYStr)) {
                validData = true;
                ec.Add($"Object {DID.Name} does not have a value for the Interactable size Y component");
            }

            if(!validData) {
                // The box is built from offset X, offset Y, size X, size Y in that order;
                // float.Parse uses the invariant culture and throws on text that is not a number.
                InteractableBox = new MapRect(float.Parse(offsetXStr, CultureInfo.InvariantCulture), float.Parse(offsetYStr, CultureInfo.InvariantCulture), float.Parse(sizeXStr, CultureInfo.InvariantCulture), float.Parse(sizeYStr, CultureInfo.InvariantCulture));
            }
        }

        public IEnumerable<KeyValuePair<string, string>> GetAssetBundleInfo() {
            HashSet<KeyValuePair<string, string>> assetBundleInfo = new HashSet<KeyValuePair<string, string>>();

            // Only this filter contributes. For example, a prefab named rock yields the pair
            // (rock.prefab, rock), with the file name first and the bundle name second.
            if(Filter == MapEditorPrefabFilter.DecorationAndTransitionPoint) {
                // A prefab with no name is skipped instead of producing a bundle entry.
                if(PrefabName.Name != null) {
                    string prefabName = PrefabName.Name + ".prefab";
                    assetBundleInfo.Add(new KeyValuePair<string, string>(prefabName, PrefabName.Name));
                }
            }
            return assetBundleInfo;
        }
    }
}
