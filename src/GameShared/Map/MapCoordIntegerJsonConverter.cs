using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Turbine;

namespace GameShared.Map
{

    /// <summary>
    /// A JSON converter for <see cref="MapCoord"/> that converts to longs instead of floats.
    /// </summary>
	public class MapCoordIntegerJsonConverter : JsonConverter
	{
        /// <summary>
        /// Determines whether this instance can convert the specified object type.
        /// </summary>
        /// <param name="objectType">The object type.</param>
        /// <returns>
        ///   <c>true</c> if this instance can convert the specified object type; otherwise, <c>false</c>.
        /// </returns>
		public override bool CanConvert(Type objectType)
		{
			// Exact type match only, so a nullable MapCoord is not routed to this converter.
			return typeof(MapCoord) == objectType;
		}

        /// <summary>
        /// Gets a value indicating whether this instance can read.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can read; otherwise, <c>false</c>.
        /// </value>
		public override bool CanRead
		{
			get { return true; }
		}

        /// <summary>
        /// Gets a value indicating whether this instance can write.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can write; otherwise, <c>false</c>.
        /// </value>
		public override bool CanWrite
		{
			get { return true; }
		}

        /// <summary>
        /// Reads the JSON representation of the object.
        /// </summary>
        /// <param name="reader">The <see cref="JsonReader"/> to read from.</param>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="existingValue">The existing value of object being read.</param>
        /// <param name="serializer">The calling serializer.</param>
        /// <returns>
        /// The object value.
        /// </returns>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			JObject jsonObj = JObject.Load(reader);

			if(jsonObj == null)
			{
				throw new Exception("Expected a MapCoord but it was null");
			}

			// Expects an object with "x" and "y". The values are read back as floats, so
			// fractional values written elsewhere are kept.
			return new MapCoord(jsonObj["x"].ToObject<float>(), jsonObj["y"].ToObject<float>());
		}

        /// <summary>
        /// Writes the JSON representation of the object.
        /// </summary>
        /// <param name="writer">The <see cref="JsonWriter"/> to write to.</param>
        /// <param name="value">The value.</param>
        /// <param name="serializer">The calling serializer.</param>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			Guard.Argument.IsTrue(value is MapCoord, "value", "Value argument isn't a MapCoord");
			MapCoord? coord = value as MapCoord?;
			if(coord.HasValue)
			{
				JObject mapCoord = new JObject();
				// Casting to long truncates toward zero: 3.7 becomes 3 and -2.5 becomes -2.
				// Fractional coordinates therefore do not round-trip.
				mapCoord["x"] = (long) coord.Value.x;
				mapCoord["y"] = (long) coord.Value.y;
				mapCoord.WriteTo(writer);
			}
		}
	}    
}
