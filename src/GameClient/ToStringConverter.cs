using System;
using System.Globalization;
using Newtonsoft.Json;

namespace GameClient
{
	/// <summary>
	/// Writes a value of type T as its invariant string (the services send 64-bit ids as strings);
	/// reads it back from a string or a plain number.
	/// </summary>
	public class ToStringConverter<T> : JsonConverter where T : IConvertible
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(T);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteValue(((IConvertible)value).ToString(CultureInfo.InvariantCulture));
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
			{
				return existingValue;
			}
			return Convert.ChangeType(reader.Value, typeof(T), CultureInfo.InvariantCulture);
		}
	}
}
