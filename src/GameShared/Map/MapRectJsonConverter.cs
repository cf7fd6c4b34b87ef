/*
 * Converts a MapRect to and from a JSON object with keys X, Y, W and H. Unlike the integer
 * converter, which truncates, it keeps the float values as they are.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Turbine;

namespace GameShared.Map
{
    public class MapRectJsonConverter : JsonConverter
    {
        private const string X_PROPERTY = "X";
        private const string Y_PROPERTY = "Y";
        private const string WIDTH_PROPERTY = "W";
        private const string HEIGHT_PROPERTY = "H";

        public override bool CanConvert(Type objectType)
        {
            return typeof(MapRect) == objectType;
        }

        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return true;
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject obj = JObject.Load(reader);
            // All four keys are required; if one is missing, the indexer yields null and the read
            // throws.
            return new MapRect(obj[X_PROPERTY].ToObject<float>(), obj[Y_PROPERTY].ToObject<float>(),
                               obj[WIDTH_PROPERTY].ToObject<float>(), obj[HEIGHT_PROPERTY].ToObject<float>());
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The unboxing cast requires value to be a MapRect; anything else throws
            // InvalidCastException.
            MapRect rect = (MapRect)value;

            JObject output = new JObject();

            output[X_PROPERTY] = rect.Position.x;
            output[Y_PROPERTY] = rect.Position.y;
            output[WIDTH_PROPERTY] = rect.Width;
            output[HEIGHT_PROPERTY] = rect.Height;

            output.WriteTo(writer);
        }
    }
}
