/*
 * Refers to a display tile by its DataID, serialized under D; instances compare by reference.
 */
using Newtonsoft.Json;
using Turbine;

namespace GameShared.Map
{
    [JsonObject(MemberSerialization.OptIn)]
    public class TerrainDisplayTile
    {
        [JsonProperty(PropertyName = "D")]
        public DataID TileDID { get; private set; }

        public TerrainDisplayTile(DataID tileDID)
        {
            TileDID = tileDID;
        }
    }
}
