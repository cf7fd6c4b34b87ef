/*
 * Converts a MapRect to and from JSON with whole-number values under the keys x, y, w and h.
 * Reading also accepts width and height, and treats a size as zero when both of its keys are
 * missing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Turbine;

namespace GameShared.Map
{
    public class MapRectIntegerJsonConverter : JsonConverter
    {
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

            if (obj == null)
            {
                throw new Exception("Expected a MapCoord but it was null");
            }

            // The short key is tried first and then the long one, so {"x":1,"y":2,"width":5} reads
            // as a 5 by 0 rectangle.
            JToken widthToken;
            if (!obj.TryGetValue("w", out widthToken))
            {
                if (!obj.TryGetValue("width", out widthToken))
                {
                    widthToken = "0";
                }
            }

            JToken heightToken;
            if (!obj.TryGetValue("h", out heightToken))
            {
                if (!obj.TryGetValue("height", out heightToken))
                {
                    heightToken = "0";
                }
            }

            // x and y have no fallback, so both must be present.
            return new MapRect(obj.GetValue("x").ToObject<float>(), obj.GetValue("y").ToObject<float>(), widthToken.ToObject<float>(), heightToken.ToObject<float>());
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Guard.Argument.IsTrue(value is MapRect, "value", "Value argument isn't a MapRect");

            MapRect? obj = value as MapRect?;
            if (obj != null)
            {
                JObject output = new JObject();

                // Casting to long truncates toward zero, so a rect at (3.7, -2.5) sized 4.9 by 1
                // is written as x 3, y -2, w 4, h 1.
                output["x"] = (long)obj.Value.Position.x;
                output["y"] = (long)obj.Value.Position.y;
                output["w"] = (long)obj.Value.Width;
                output["h"] = (long)obj.Value.Height;

                output.WriteTo(writer);
            }
        }
    }
}
