/*
 * Converts closed RStarLeafData<> types to a JSON object holding the runtime type name under T and
 * the wrapped Data value under D. Writing reads the Data property by reflection and serializes it
 * with the caller's serializer. Reading resolves the stored name, deserializes D as that type's
 * generic argument and passes the result to the type's constructor.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Reflection;
using Turbine;

namespace GameShared.Map
{
    public class RStarLeafDataConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            Type info = objectType.GetTypeInfo();
            return info.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(RStarLeafData<>);
        }
        
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject obj = JObject.Load(reader);

            // The concrete type comes only from the stored name, so objectType may be the open
            // generic definition, as the node converter passes it.
            Type type = GetType(obj);
            JObject data = (JObject)obj[DATA_PROPERTY_NAME];

            Type typeInfo = type.GetTypeInfo();

            object internalData = serializer.Deserialize(data.CreateReader(), typeInfo.GetGenericArguments()[0]);

            // The leaf type needs a public constructor taking its data value.
            object leaf = Activator.CreateInstance(type, internalData);

            return leaf;
        }

        private Type GetType(JObject leafObj)
        {
            string typeName = leafObj[TYPE_PROPERTY_NAME].ToObject<string>();

            return Type.GetType(typeName);
        }

        #region Serialization

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            JObject jsonObj = new JObject();

            Type objectType = value.GetType();

            jsonObj.Add(TYPE_PROPERTY_NAME, objectType.ToString());

            Type typeInfo = objectType.GetTypeInfo();

            // Data may be non-public, which is why both visibility flags are given.
            var dataProperty = typeInfo.GetProperty("Data", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

            object dataElement = dataProperty.GetValue(value);

            jsonObj.Add(DATA_PROPERTY_NAME, JObject.FromObject(dataElement, serializer));

            jsonObj.WriteTo(writer);
        }

        #endregion

        #region Property Names

        private string TYPE_PROPERTY_NAME = "T";
        private string DATA_PROPERTY_NAME = "D";

        #endregion
    }
}
