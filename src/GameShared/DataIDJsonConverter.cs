using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Turbine;

namespace GameShared
{
	/// <summary>
	/// This converter supports serializing the DataID into either a strait long value, or the full object
	/// when dealing with adaptive datafields. Client cannot accept adaptive long.
	/// </summary>
	public class DataIDJsonConverter : JsonConverter
	{
		/// <summary>
		/// This defines the serialized format of DataID.
		/// Full version is <code>{"ID":"stuff", "Name":"stuff}</code>
		/// while the condensed version is just a stringified long.
		/// </summary>
		public enum Format
		{
			/// <summary>
			/// Full writes an object with ID and Name; Condensed writes only the ID as a string.
			/// </summary>
			Condensed, Full
		}
		private Format _format;

		/// <summary>
		/// Full is the default used by the attribute on DataID itself.
		/// </summary>
		public DataIDJsonConverter() { _format = Format.Full; }
		public DataIDJsonConverter(Format format) { _format = format; }

		/// <summary>
		/// Determines whether this instance can convert the specified objectType.
		/// </summary>
		/// <returns><c>true</c> if this instance can convert the specified objectType; otherwise, <c>false</c>.</returns>
		public override bool CanConvert(Type objectType)
		{
			return typeof(DataID).IsAssignableFrom(objectType);
		}

		public override bool CanRead
		{
			get { return true; }
		}

		public override bool CanWrite
		{
			get { return true; }
		}


		/// <summary>
		/// Reads a json object from the reader and translates it to a a DataID object.
		/// </summary>
		/// <returns>The json.</returns>
		/// <param name="reader">Reader.</param>
		/// <param name="objectType">Object type.</param>
		/// <param name="existingValue">Existing value.</param>
		/// <param name="serializer">Serializer.</param>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			long? id = null;
			string name = null;

			switch (reader.TokenType)
			{
				// JSON null becomes the invalid DataID rather than an error.
				case JsonToken.Null: 	return DataID.Invalid;

				case JsonToken.StartObject:
				{
					// We have a full DataID object.
					JObject jsonObj = JObject.Load(reader);
					// The ID may arrive as a number or as a numeric string, as WriteJson writes it
					// as a string.
					id = jsonObj.Value<long>("ID");
					name = jsonObj.Value<string>("Name");

					break;
				}

				case JsonToken.Integer:
				{
					id = serializer.Deserialize<long>(reader);
					break;
				}

				case JsonToken.String:
				{
					// We have a string, probably a serialized ID value.
					id = long.Parse(serializer.Deserialize<string>(reader));
					break;
				}

				default:
				{
					throw new ArgumentException(string.Format("Unexpected token: {0}", reader.TokenType));
				}
			}

			if (id != null)
			{
				// Prefers the registered instance so its name is kept even when the JSON carried
				// none; needs DataIDService.Current to be set.
				DataID retval = DataIDService.Current.GetDataIDByID(id.Value);

				// GetDataIDByID returns Invalid when not found, whose ID differs from any nonzero
				// request.
				if (retval.ID != id.Value)
					retval = new DataID(id.Value, name);

				return retval;
			}

			throw new ArgumentException(string.Format("Unexpected token: {0}", reader.TokenType));
		}

		/// <summary>
		/// Writes a DataID object to its serialized form.
		/// </summary>
		/// <param name="writer">Writer.</param>
		/// <param name="value">Value.</param>
		/// <param name="serializer">Serializer.</param>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			Turbine.Guard.Argument.IsTrue(value is DataID, "value", "Value argument isn't a DataID");

			DataID? nValue = (value as DataID?);

			switch (_format)
			{
				case Format.Full:
				{
					JObject obj = (new JObject());
					// Written as a string so the 64-bit value survives readers that store numbers
					// as doubles.
					obj["ID"] = nValue.Value.ID.ToString();
					obj["Name"] = nValue.Value.Name;

					obj.WriteTo(writer);

					break;
				}

				case Format.Condensed:
				{
					writer.WriteValue(nValue.Value.ID.ToString());
					break;
				}
			}
		}
	}
}

/* vim: set ai sw=4 sta nowrap lbr: */
