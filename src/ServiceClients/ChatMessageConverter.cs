/*
 * Flattens a chat message object keyed by language into a map from language key to its "clean"
 * text, e.g. {"en": {"clean": "hi"}} becomes "en" mapped to "hi"; writing throws.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Turbine;
using System.Reflection;

namespace ServiceClients
{
	public class ChatMessageConverter : JsonConverter
	{
		public override bool CanConvert (Type objectType)
		{
			return objectType == typeof(Dictionary<string, Dictionary<string, string>>);
		}
		/// <summary>
		/// Each property value is cast to JObject, so a non-object value throws; a language object
		/// without "clean" gives a null entry.
		/// </summary>
		public override object ReadJson (JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			Dictionary<string, string> chatMessageDict = new Dictionary<string, string> ();
			JObject chatMessage = JObject.Load (reader);
			foreach (JProperty property in chatMessage.Properties())
			{
				JObject languageObj = (JObject)property.Value;
				chatMessageDict [property.Name] = (string)languageObj ["clean"];
			}

			return chatMessageDict;
		}
		public override void WriteJson (JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotImplementedException ();
		}
	}
}
