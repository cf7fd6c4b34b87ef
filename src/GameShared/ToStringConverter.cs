/*
 * Writes values of exactly type T as their ToString text and reads any token back by converting it
 * to T with JToken.Value. For example, with T = long, both "42" and 42 read as 42.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameShared
{
    public class ToStringConverter<T> : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(T).Equals(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JToken jt = JToken.ReadFrom(reader);
            return jt.Value<T>();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value.ToString());
        }
    }
}
