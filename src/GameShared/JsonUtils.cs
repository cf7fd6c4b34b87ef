/*
 * Centralizes JSON reading and writing on two shared Json.NET serializers that differ only in
 * whether default-valued members are written. Both indent output, embed type names when a runtime
 * type differs from the declared type, write longs as strings, and replace each string read
 * through StringLookup. Serialize picks a serializer by the includeDefaults flag; every
 * Deserialize and Populate overload reads with the include-defaults serializer.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Newtonsoft.Json;

using Turbine;

namespace GameShared
{
    public static class JsonUtils
    {
        public class StringLookupConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(string);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // Each deserialized string is treated as a key and replaced by StringLookup's
                // result.
                return StringLookup.Current.GetString((string)reader.Value);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                // Writes the looked-up text back as-is, so a round trip stores the text and not
                // the original key.
                writer.WriteValue(value);
            }

            /// <summary>
            /// One shared instance, registered in both settings objects.
            /// </summary>
            public static readonly JsonConverter Instance = new StringLookupConverter();
        }

        /// <summary>
        /// Members holding their default value are still written.
        /// </summary>
        static JsonSerializerSettings includeDefaultsSettings =
            new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                Formatting = Formatting.Indented,
                DefaultValueHandling = DefaultValueHandling.Include,
                Converters = new List<JsonConverter>()
                {
                    new ToStringConverter<long>(),
                    StringLookupConverter.Instance,
                }
            };
        public static JsonSerializer IncludeDefaultsSerializer = JsonSerializer.Create(includeDefaultsSettings);

        /// <summary>
        /// Same as the settings above, except that members equal to their default value are left
        /// out when writing.
        /// </summary>
        static JsonSerializerSettings excludeDefaultsSettings =
            new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                Formatting = Formatting.Indented,
                DefaultValueHandling = DefaultValueHandling.Ignore,
                Converters = new List<JsonConverter>()
                {
                    new ToStringConverter<long>(),
                    StringLookupConverter.Instance,
                }
            };
        static JsonSerializer excludeDefaultsSerializer = JsonSerializer.Create(excludeDefaultsSettings);

        static public void Serialize(object toSerialize, Stream stream, bool includeDefaults = true)
        {
            // Disposing the JSON writer closes the StreamWriter, which with Json.NET's default
            // CloseOutput also closes the caller's stream.
            using (var jsonWriter = new JsonTextWriter(new StreamWriter(stream)))
            {
                (includeDefaults ? IncludeDefaultsSerializer : excludeDefaultsSerializer).Serialize(jsonWriter, toSerialize);
            }
        }

        static public string Serialize(object toSerialize, bool includeDefaults = true)
        {
            StringWriter stringWriter = new StringWriter();
            using (var jsonWriter = new JsonTextWriter(stringWriter))
            {
                (includeDefaults ? IncludeDefaultsSerializer : excludeDefaultsSerializer).Serialize(jsonWriter, toSerialize);
            }
            // The text is read after the using block, once disposal has flushed the JSON writer
            // into the StringWriter.
            return stringWriter.ToString();
        }

        static public T Deserialize<T>(Stream stream)
        {
            using (var reader = new JsonTextReader(new StreamReader(stream)))
            {
                // Disposing the reader also closes the supplied stream.
                return IncludeDefaultsSerializer.Deserialize<T>(reader);
            }
        }

        static public object Deserialize(Stream stream, Type type)
        {
            using (var reader = new JsonTextReader(new StreamReader(stream)))
            {
                return IncludeDefaultsSerializer.Deserialize(reader, type);
            }
        }

        static public T Deserialize<T>(string jsonData)
        {
            using (var reader = new JsonTextReader(new StringReader(jsonData)))
            {
                return IncludeDefaultsSerializer.Deserialize<T>(reader);
            }
        }

        static public void Populate(object unpacked, Stream stream)
        {
            using (var reader = new JsonTextReader(new StreamReader(stream)))
            {
                // Fills the existing object's members from the JSON instead of creating a new
                // object; members the JSON does not name keep their current values.
                IncludeDefaultsSerializer.Populate(reader, unpacked);
            }
        }
    }
}
