/*
 * Extension methods that turn ISpecificRecord objects into Avro binary or one of three JSON forms,
 * and read them back into an existing object. Each call looks up AvroSchemaService from
 * ServiceProvider.Current to get a cached writer or reader, so that service must be registered
 * first, for example through AddAvroSchemaService. Reading fills the object passed in rather than
 * creating one. When no writer schema is given, the data is assumed to use the object's own
 * schema. The remaining helpers write bytes to a file and convert between strings, streams and
 * UTF-8 bytes.
 */
using Avro;
using Avro.IO;
using Avro.Specific;
using System;
using System.IO;
using System.Text;
using Turbine;


namespace GameShared
{
    public static class AvroSerializerExtensions
    {
        /// <summary>
        /// Writes into a fresh MemoryStream and copies it out with ToArray, which returns all
        /// written bytes whatever the stream's position.
        /// </summary>
        public static byte[] SerializeToBinary<T>(this T serializeObject) where T : class, ISpecificRecord
        {
            using (MemoryStream dataStream = new MemoryStream())
            {
                serializeObject.SerializeToBinary(dataStream);
                return dataStream.ToArray();
            }
        }

        public static void SerializeToBinary(this ISpecificRecord serializeObject, Stream dataStream)
        {
            var writer = ServiceProvider.Current.GetRequiredService<AvroSchemaService>().GetWriter(serializeObject);

            writer.Write(serializeObject, new BinaryEncoder(dataStream));
        }

        /// <summary>
        /// Pass writerSchema when the data was written under another schema. Avro then resolves it
        /// into objectToRead's schema, for example filling a field the writer lacked from the
        /// reader's default.
        /// </summary>
        public static void DeserializeFromBinary(this ISpecificRecord objectToRead, Stream dataStream, Schema writerSchema = null)
        {
            if (writerSchema == null)
            {
                writerSchema = objectToRead.Schema;
            }
            var reader = ServiceProvider.Current.GetRequiredService<AvroSchemaService>().GetReader(writerSchema, objectToRead);
            reader.Read(objectToRead, new BinaryDecoder(dataStream));
        }

        /// <summary>
        /// Output goes to the stream set in options.DataStream, and each public caller sets that to
        /// the same stream it passes in. Flush runs after Write so anything the encoder holds is
        /// pushed out before the caller goes on.
        /// </summary>
        private static void SerializeToJson(ISpecificRecord objectToWrite, Stream dataStream, SerializationOptions options)
        {
            var encoder = new JsonEncoder(options);
            var writer = ServiceProvider.Current.GetRequiredService<AvroSchemaService>().GetWriter(objectToWrite);
            writer.Write(objectToWrite, encoder);
            encoder.Flush();
        }

        private static void DeserializeFromJson(this ISpecificRecord objectToRead, Stream dataStream, Schema writerSchema, SerializationOptions options)
        {
            if (writerSchema == null)
            {
                writerSchema = objectToRead.Schema;
            }
            var decoder = new JsonDecoder(options);
            var reader = ServiceProvider.Current.GetRequiredService<AvroSchemaService>().GetReader(writerSchema, objectToRead);
            reader.Read(objectToRead, decoder);
        }

        /// <summary>
        /// Each JSON form is fixed by its UseTags and BeautifyNames settings: pretty sets both,
        /// tagged sets only UseTags, normal sets neither. Data must be read back with the
        /// Deserialize method of the same form so the decoder uses matching options.
        /// </summary>
        public static void SerializeToPrettyJson(this ISpecificRecord objectToWrite, Stream dataStream)
        {
            SerializeToJson(objectToWrite, dataStream, 
            new SerializationOptions
            {
                DataStream = dataStream,
                UseTags = true,
                BeautifyNames = true
            });
        }

        public static void DeserializeFromPrettyJson(this ISpecificRecord objectToRead, Stream dataStream, Schema writerSchema = null)
        {
            DeserializeFromJson(objectToRead, dataStream, writerSchema,
                new SerializationOptions
                {
                    DataStream = dataStream,
                    UseTags = true,
                    BeautifyNames = true
                });
        }

        public static void SerializeToTaggedJson(this ISpecificRecord objectToWrite, Stream dataStream)
        {
            SerializeToJson(objectToWrite, dataStream, 
            new SerializationOptions
            {
                DataStream = dataStream,
                UseTags = true,
                BeautifyNames = false
            });
        }

        public static void DeserializeFromTaggedJson(this ISpecificRecord objectToRead, Stream dataStream, Schema writerSchema = null)
        {
            DeserializeFromJson(objectToRead, dataStream, writerSchema,
                new SerializationOptions
                {
                    DataStream = dataStream,
                    UseTags = true,
                    BeautifyNames = false
                });
        }

        public static void SerializeToNormalJson(this ISpecificRecord objectToWrite, Stream dataStream)
        {
            SerializeToJson(objectToWrite, dataStream, 
            new SerializationOptions
            {
                DataStream = dataStream,
                UseTags = false,
                BeautifyNames = false
            });
        }

        public static void DeserializeFromNormalJson(this ISpecificRecord objectToRead, Stream dataStream, Schema writerSchema = null)
        {
            DeserializeFromJson(objectToRead, dataStream, writerSchema,
                new SerializationOptions
                {
                    DataStream = dataStream,
                    UseTags = false,
                    BeautifyNames = false
                });
        }

        /// <summary>
        /// The brackets are written as raw single bytes around exactly one record's JSON.
        /// </summary>
        public static void SerializeToNormalJsonWithWrappingArray(this ISpecificRecord objectToWrite, Stream dataStream)
        {
            dataStream.WriteByte((byte)'[');
            SerializeToNormalJson(objectToWrite, dataStream);
            dataStream.WriteByte((byte)']');
        }

        public static void DeserializeFromNormalJsonWithWrappingArray(this ISpecificRecord objectToRead, Stream dataStream, Schema writerSchema = null)
        {
            char openingToken = (char)dataStream.ReadByte();
            if (openingToken != '[')
            {
                throw new Exception(string.Format("Expected our first token to be '[', got '{0}' instead.", openingToken));
            }
            // The closing bracket is never consumed.
            DeserializeFromNormalJson(objectToRead, dataStream, writerSchema);
        }

        public static void WriteToFile(string fileName, byte[] data)
        {
            using (var stream = new FileStream(fileName, FileMode.Create))
            {
                // The bytes are written as given, binary records included. FileMode.Create
                // overwrites any existing file.
                stream.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Decodes the rest of the stream as text and encodes it again as UTF-8. A byte order mark
        /// is not carried over, and bytes that are not valid text are replaced, so this suits JSON
        /// output, not binary records.
        /// </summary>
        public static byte[] StreamToByteArray(Stream stream)
        {
            var sr = new StreamReader(stream);
            string fileContents = sr.ReadToEnd();
            return StringToByteArray(fileContents);
        }

        public static byte[] StringToByteArray(string str)
        {
            return Encoding.UTF8.GetBytes(str);
        }

        public static string ByteArrayToString(byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
