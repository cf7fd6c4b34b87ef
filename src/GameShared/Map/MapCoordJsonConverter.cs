using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameShared.Map
{
    /// <summary>
    /// A JSON converter for <see cref="MapCoord"/>
    /// </summary>
	public class MapCoordJsonConverter : JsonConverter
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
			// Matches MapCoord exactly, so nullable MapCoord values are not routed here.
			return objectType.Equals(typeof(MapCoord));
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
			// Expects a single string token, not an object. A null token leaves reader.Value null,
			// and this line throws.
			string coordStr = reader.Value.ToString();

			// Parsing relies on MapCoord's explicit string conversion, which must accept whatever
			// MapCoord.ToString writes in WriteJson.
			return (MapCoord) coordStr;
		}

        /// <summary>
        /// Writes the JSON representation of the object.
        /// </summary>
        /// <param name="writer">The <see cref="JsonWriter"/> to write to.</param>
        /// <param name="value">The value.</param>
        /// <param name="serializer">The calling serializer.</param>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			MapCoord coord = (MapCoord)value;
			// The stored format is whatever MapCoord.ToString returns. Changing it changes the
			// stored JSON, which must stay readable by the string cast.
			writer.WriteValue(coord.ToString());
		}
	}
}
