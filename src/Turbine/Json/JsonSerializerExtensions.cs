/*
 * Extension helpers around a Newtonsoft JsonSerializer. They cover Deserialize from strings,
 * streams and TextReaders, file helpers that forward to JsonUtils, and writers for strings,
 * streams and files in JSON or BSON. Each reading overload wraps its input in the next reader
 * layer (string to StringReader, Stream to StreamReader, TextReader to JsonTextReader) and
 * disposes that wrapper when done. Disposing a StreamReader, StreamWriter, JsonTextReader or
 * BsonWriter closes what lies beneath it by default, so the stream and reader overloads close the
 * caller's stream or reader.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace Turbine.Json
{
    public static class JsonSerializerExtensions
    {
        #region DESERIALIZATION

        public static T Deserialize<T>(this JsonSerializer jsonSerializer, string json)
        {
            Guard.Argument.IsNotNull(jsonSerializer, nameof(jsonSerializer));
            Guard.Argument.IsNotNull(json, nameof(json));

            using (StringReader stringReader = new StringReader(json))
            {
                // StringReader is not a JsonReader, so this binds to the TextReader extension
                // below, which adds the JsonTextReader layer.
                return jsonSerializer.Deserialize<T>(stringReader);
            }
        }

        public static object Deserialize(this JsonSerializer jsonSerializer, string json, Type type)
        {
            Guard.Argument.IsNotNull(jsonSerializer, nameof(jsonSerializer));
            Guard.Argument.IsNotNull(type, nameof(type));
            Guard.Argument.IsNotNull(json, nameof(json));

            using (StringReader stringReader = new StringReader(json))
            {
                // This binds to JsonSerializer's own Deserialize(TextReader, Type) instance
                // method, because instance methods take precedence over this class's extension.
                return jsonSerializer.Deserialize(stringReader, type);
            }
        }

        public static T Deserialize<T>(this JsonSerializer jsonSerializer, Stream stream)
        {
            Guard.Argument.IsNotNull(jsonSerializer, nameof(jsonSerializer));
            Guard.Argument.IsNotNull(stream, nameof(stream));

            // This routes through the TextReader extension. Disposing the StreamReader also closes
            // the caller's stream, which cannot be read again after this call.
            using (StreamReader streamReader = new StreamReader(stream))
            {
                return jsonSerializer.Deserialize<T>(streamReader);
            }
        }

        public static object Deserialize(this JsonSerializer jsonSerializer, Stream stream, Type type)
        {
            Guard.Argument.IsNotNull(jsonSerializer, nameof(jsonSerializer));
            Guard.Argument.IsNotNull(type, nameof(type));
            Guard.Argument.IsNotNull(stream, nameof(stream));

            using (StreamReader streamReader = new StreamReader(stream))
            {
                // This goes straight to the serializer's instance method, and the stream is closed
                // when the StreamReader is disposed.
                return jsonSerializer.Deserialize(streamReader, type);
            }
        }
        
        public static T Deserialize<T>(this JsonSerializer jsonSerializer, TextReader textReader)
        {
            Guard.Argument.IsNotNull(jsonSerializer, nameof(jsonSerializer));
            Guard.Argument.IsNotNull(textReader, nameof(textReader));

            // The JsonTextReader closes the given TextReader on dispose, because CloseInput
            // defaults to true.
            using (JsonTextReader jsonTextReader = new JsonTextReader(textReader))
            {
                return jsonSerializer.Deserialize<T>(jsonTextReader);
            }
        }

        public static object Deserialize(this JsonSerializer jsonSerializer, TextReader textReader, Type type)
        {
            Guard.Argument.IsNotNull(jsonSerializer, nameof(jsonSerializer));
            Guard.Argument.IsNotNull(type, nameof(type));
            Guard.Argument.IsNotNull(textReader, nameof(textReader));

            using (JsonTextReader jsonTextReader = new JsonTextReader(textReader))
            {
                return jsonSerializer.Deserialize(jsonTextReader, type);
            }
        }
        
        public static object FromFile(this JsonSerializer jsonSerializer, string path, Type type, bool? isBson = null)
        {
            return JsonUtils.FromFile(jsonSerializer, path, type, isBson);
        }

        public static T FromFile<T>(this JsonSerializer jsonSerializer, string path, bool? isBson = null)
        {
            return JsonUtils.FromFile<T>(jsonSerializer, path, isBson);
        }

        /// <summary>
        /// The arguments are reordered for JsonUtils.Populate, which takes the target before the
        /// path.
        /// </summary>
        public static void Populate(this JsonSerializer jsonSerializer, string path, object target, bool? isBson = null)
        {
            JsonUtils.Populate(jsonSerializer, target, path, isBson);
        }
        
        #endregion

        #region SERIALIZATION
        
        /// <summary>
        /// Calling jsonSerializer.ToString() with no arguments still reaches object.ToString, so
        /// this extension binds only when an object argument is supplied.
        /// </summary>
        public static string ToString(this JsonSerializer jsonSerializer, object @object, JsonWriterSettings settings = null)
        {
            Guard.Argument.IsNotNull(jsonSerializer, nameof(jsonSerializer));
            Guard.Argument.IsNotNull(@object, nameof(@object));

            // A null settings value falls back to JsonWriterSettings.Default. Its options are then
            // copied onto the writer one by one, because JsonTextWriter exposes them only as
            // properties.
            settings = settings ?? JsonWriterSettings.Default;

            using (StringWriter stringWriter = new StringWriter())
            using (JsonTextWriter jsonTextWriter = new JsonTextWriter(stringWriter))
            {
                jsonTextWriter.Culture = settings.Culture;
                jsonTextWriter.DateFormatHandling = settings.DateFormatHandling;
                jsonTextWriter.DateFormatString = settings.DateFormatString;
                jsonTextWriter.DateTimeZoneHandling = settings.DateTimeZoneHandling;
                jsonTextWriter.FloatFormatHandling = settings.FloatFormatHandling;
                jsonTextWriter.Formatting = settings.Formatting;
                jsonTextWriter.Indentation = settings.Indentation;
                jsonTextWriter.IndentChar = settings.IndentChar;
                jsonTextWriter.QuoteChar = settings.QuoteChar;
                jsonTextWriter.QuoteName = settings.QuoteName;
                jsonTextWriter.StringEscapeHandling = settings.StringEscapeHandling;

                jsonSerializer.Serialize(jsonTextWriter, @object);

                // The text is taken from the StringWriter's buffer before the using blocks dispose
                // the writers.
                return stringWriter.GetStringBuilder().ToString();
            }
        }

        public static void ToStream(this JsonSerializer jsonSerializer, Stream stream, object @object, bool outputBson = false)
        {
            Guard.Argument.IsNotNull(jsonSerializer, nameof(jsonSerializer));
            Guard.Argument.IsNotNull(stream, nameof(stream));
            Guard.Argument.IsNotNull(@object, nameof(@object));

            // Both branches dispose their writer, which also closes the target stream.
            if (outputBson)
            {
                using (BsonWriter bsonWriter = new BsonWriter(stream))
                {
                    jsonSerializer.Serialize(bsonWriter, @object);
                }
            }
            else
            {
                // StreamWriter created this way writes UTF-8 without a byte order mark.
                using (StreamWriter streamWriter = new StreamWriter(stream))
                {
                    jsonSerializer.Serialize(streamWriter, @object);
                }
            }
        }

        public static void ToFile(this JsonSerializer jsonSerializer, string path, object @object, bool outputBson = false)
        {
            // FileMode.Create truncates an existing file. If serialization throws partway, the
            // file keeps whatever was written before the failure.
            using (FileStream fileStream = File.Open(path, FileMode.Create))
            {
                ToStream(jsonSerializer, fileStream, @object, outputBson);
            }
        }

        /// <summary>
        /// Both ToBson overloads only fix outputBson to true on the stream and file writers.
        /// </summary>
        public static void ToBson(this JsonSerializer jsonSerializer, Stream stream, object @object)
        {
            ToStream(jsonSerializer, stream, @object, true);
        }

        public static void ToBson(this JsonSerializer jsonSerializer, string path, object @object)
        {
            ToFile(jsonSerializer, path, @object, true);
        }
        
        /// <summary>
        /// JObject.Load requires the document to start with an object, so a root array throws
        /// JsonReaderException. The serializer's own settings play no part in this parse.
        /// </summary>
        public static JObject ToJObject(this JsonSerializer jsonSerializer, Stream stream)
        {
            Guard.Argument.IsNotNull(jsonSerializer, nameof(jsonSerializer));
            Guard.Argument.IsNotNull(stream, nameof(stream));

            using (StreamReader streamReader = new StreamReader(stream))
            using (JsonTextReader jsonTextReader = new JsonTextReader(streamReader))
            {
                return JObject.Load(jsonTextReader);
            }
        }

        #endregion
    }
}
