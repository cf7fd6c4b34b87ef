/*
 * Reads and writes a terrain tile as a compact JSON array: the terrain type as an integer, the
 * display tile's ID, and a third element, true, only when the tile is an override. A null value is
 * written as a JSON null and read back as null; any other non-array token is rejected.
 */
using System;
using Newtonsoft.Json;
using GameShared.Map;
using Newtonsoft.Json.Linq;



namespace GameShared.Map
{
    public class TerrainTileJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(SerializableTerrainTile).IsAssignableFrom(objectType);
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            switch(reader.TokenType)
            {
                case JsonToken.StartArray:
                    JArray properties = JArray.Load(reader);
                    TerrainType type = (TerrainType)(properties[0].Value<int>());

                    TerrainDisplayTile displayTile = null;
                    // A stored ID whose DataID is not valid yields a null display tile; WriteJson
                    // writes DataID.Invalid.ID for a tile that has no display tile.
                    DataID tileID = DataIDService.Current.GetDataIDByID(properties[1].Value<long>());
                    if(tileID.IsValid())
                    {
                        displayTile = new TerrainDisplayTile(tileID);
                    }

                    // A two-element array reads as not overriding, matching WriteJson, which omits
                    // the flag when it is false.
                    bool isOverride = (properties.Count > 2) && properties[2].Value<bool>();
                    return new SerializableTerrainTile(type, displayTile, isOverride);

                case JsonToken.Null:
                    return null;

                default:
                    throw new ArgumentException(string.Format("Unexpected token: {0}", reader.TokenType));
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is SerializableTerrainTile)
            {
                SerializableTerrainTile tile = (SerializableTerrainTile)value;

                JArray terrainDefinition = new JArray();
                terrainDefinition.Add((int)tile.Type);
                terrainDefinition.Add(tile.DisplayTile == null ? DataID.Invalid.ID : tile.DisplayTile.TileDID.ID);
                // Writing the flag only when true keeps ordinary tiles to two elements.
                if(tile.IsOverride)
                    terrainDefinition.Add(tile.IsOverride);

                terrainDefinition.WriteTo(writer);
            }
            else
                writer.WriteNull();
        }
    }
}
