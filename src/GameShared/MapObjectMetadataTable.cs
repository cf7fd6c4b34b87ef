/*
 * Adds lookups over the map object table: by prefab, by row ID and by editor filter. It also
 * merges every row's bundle entries into a map from bundle name to file names.
 */
using System;
using System.Collections.Generic;
using GameShared.Map;
using Newtonsoft.Json;

namespace GameShared {
    [JsonObject(MemberSerialization.OptIn)]
    public class MapObjectMetadataTable : StaticDataObjectTable<MapObjectMetadata> {
        /// <summary>
        /// A linear scan that returns the first row whose prefab matches, or null when none does.
        /// If several rows share a prefab, the table's enumeration order decides which one is
        /// returned.
        /// </summary>
        public MapObjectMetadata GetByPrefabName(DataID prefabDID) {
            foreach(var metadata in Objects.Values) {
                if(metadata.PrefabName == prefabDID) {
                    return metadata;
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike the lookup by prefab, this throws with the ID's name instead of returning null.
        /// </summary>
        public MapObjectMetadata GetByID(DataID id) {
            MapObjectMetadata data;
            if(Objects.TryGetValue(id, out data)) {
                return data;
            }
            throw new Exception($"{id.Name} does not exist in the table");
        }
        /// <summary>
        /// Each matching key is converted back to a DataID through the shared ID service.
        /// </summary>
        public IList<DataID> GetDataOfType(MapEditorPrefabFilter type) {
            List<DataID> output = new List<DataID>();
            foreach(var key in Objects.Keys) {
                if(Objects[key].Filter == type) {
                    output.Add(DataIDService.Current.GetDataIDByID(key));
                }
            }
            return output;
        }

        public MapEditorPrefabFilter GetPrefabType(DataID prefab) {
            return Objects[prefab].Filter;
        }

        /// <summary>
        /// Groups entries by bundle name. Two rows that both yield (rock.prefab, rock) collapse to
        /// rock -&gt; {rock.prefab}, while a bundle name not seen before starts a new set.
        /// </summary>
        public IDictionary<string, HashSet<string>> GetAssetBundleInfo() {
            IDictionary<string, HashSet<string>> output = new Dictionary<string, HashSet<string>>();
            foreach(var data in Objects.Values) {
                foreach(var pair in data.GetAssetBundleInfo()) {
                    HashSet<string> prefabNames;
                    if(output.TryGetValue(pair.Value, out prefabNames)) {
                        prefabNames.Add(pair.Key);
                    } else {
                        prefabNames = new HashSet<string>() { pair.Key };
                        output.Add(pair.Value, prefabNames);
                    }
                }
            }
            return output;
        }
    }
}
