/*
 * Stores any List<T> as a JSON array of strings. Writing calls ToString on each element. Reading
 * deserializes a string array, creates an empty list of the requested type and converts each
 * string to the element type, so ["1","2"] becomes a List<int> holding 1 and 2.
 */
using Newtonsoft.Json;
using System;
using System.Reflection;

using Turbine;

namespace GameShared
{
    public class ToStringListConverter : JsonConverter
    {
        public override bool CanConvert(System.Type objectType)
        {
            var typeInfo = objectType.GetTypeInfo();
            return typeInfo.IsGenericType && (typeInfo.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var deserializedList = serializer.Deserialize<System.Collections.Generic.List<string>>(reader);
            // Activator creates the concrete requested list type, so the result matches objectType
            // exactly.
            var valueList = (System.Collections.IList)Activator.CreateInstance(objectType);

            var typeInfo = objectType.GetTypeInfo();
            var listValueType = typeInfo.GetGenericArguments()[0];

            foreach (var item in deserializedList)
            {
                // Each string must be convertible by Convert.ChangeType, which uses the current
                // culture; otherwise it throws.
                valueList.Add(Convert.ChangeType(item, listValueType));
            }

            return valueList;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var list = (System.Collections.IList)value;
            var outputList = new System.Collections.Generic.List<string>(list.Count);

            foreach (var item in list)
            {
                outputList.Add(item.ToString());
            }

            serializer.Serialize(writer, outputList);
        }
    }
}
