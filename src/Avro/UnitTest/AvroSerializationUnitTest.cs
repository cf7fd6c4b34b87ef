/*
 * Round-trips one populated test record through Avro binary encoding and three JSON encoder
 * configurations, checking after each that the decoded copy equals the original. Start drives a
 * shared routine, SerializationTest, once per format, handing it a matched encode and decode pair;
 * the binary pair builds a BinaryEncoder or BinaryDecoder over the stream, while the JSON pairs
 * fill SerializationOptions and defer to shared JSON helpers. Every encode and decode helper
 * catches its own exceptions and returns error text plus any debug log as a string, so a failure
 * only stops the run when the comparison in SerializationTest throws. A second namespace holds
 * hand-written specific record classes: a base record with two fields and variants that each
 * insert one field of a different Avro type with a schema default, plus a 16-byte fixed type and a
 * nested record those variants use.
 */
using Avro;
using Avro.Generic;
using Avro.IO;
using Avro.UnitTest;
using GameShared;
using System;
using System.Collections.Generic;
using System.IO;
using Turbine;
using UnityEngine;

/// <summary>
/// Keeps no instance state; each SerializationTest call builds its own objects and stream, so one
/// format's run cannot leave data behind for the next, and the only coupling between runs is that
/// an exception from one ends Start.
/// </summary>
public class AvroSerializationUnitTest
{
    public AvroSerializationUnitTest()
    {
    }

    /// <summary>
    /// Runs the four round trips in the order Binary, NormalJson, TaggedJson, PrettyJson. Nothing
    /// here catches the exception SerializationTest throws on a mismatch, so the first failing
    /// format aborts the rest; for example a TaggedJson failure means PrettyJson never runs and its
    /// success message never appears.
    /// </summary>
    public void Start()
    {
        // binary
        SerializationTest("Binary", BinaryEncoder, BinaryDecoder);

        // json
        SerializationTest("NormalJson", NormalJsonEncoder, NormalJsonDecoder);
        // The three JSON variants differ only in the SerializationOptions flags their helpers set:
        // NormalJson has UseTags and BeautifyNames both false, TaggedJson turns UseTags on, and
        // PrettyJson turns both on.
        SerializationTest("TaggedJson", TaggedJsonEncoder, TaggedJsonDecoder);
        SerializationTest("PrettyJson", PrettyJsonEncoder, PrettyJsonDecoder);
    }

    /// <summary>
    /// Shared writer path for every JSON variant. The dataStream argument is not used directly
    /// here; the stream reaches the encoder only through options.DataStream, which each caller sets
    /// to the same stream. Returns the error text, if any, followed by the encoder's debug log, for
    /// example "Error: ...\n\n" and then the log, or just the log when Write succeeds.
    /// </summary>
    protected string JsonEncoder(Stream dataStream, Avro.Generic.DatumWriter<Avro.Specific.ISpecificRecord> writer, Avro.Specific.ISpecificRecord record, SerializationOptions options)
    {
        string s_debugLog = String.Empty;
        string s_debugError = String.Empty;

        // The using block disposes the encoder when the block ends, so the debug log has to be
        // read inside it, after Write.
        using (var encoder = new GameShared.JsonEncoder(options))
        {
            try
            {
                // Exceptions from Write are logged and turned into text rather than rethrown, so
                // the caller carries on and any damage is caught later by the equality check in
                // SerializationTest.
                writer.Write(record, encoder);
            }
            catch (Exception err)
            {
                s_debugError = string.Format("Error: {0}\n\n", err.ToString());
                Debug.LogError(s_debugError);
            }

            // Read even when Write threw, so whatever the encoder logged before the failure is
            // kept. The as-cast means the encoder must derive from SerializerCommon for this call,
            // and because the call sits outside the try, anything it throws reaches the caller.
            s_debugLog = (encoder as SerializerCommon).GetDebugLog();
        }

        return string.Format("{0}{1}", s_debugError, s_debugLog);
    }

    /// <summary>
    /// Read-side twin of JsonEncoder: builds a JsonDecoder from the given options, fills the
    /// caller's record in place, and returns error text followed by the decoder's debug log in the
    /// same format.
    /// </summary>
    protected string JsonDecoder(Stream dataStream, Avro.Generic.DatumReader<Avro.Specific.ISpecificRecord> reader, Avro.Specific.ISpecificRecord record, SerializationOptions options)
    {
        string s_debugError = String.Empty;

        var decoder = new GameShared.JsonDecoder(options);

        try
        {
            // The value Read returns is discarded; SerializationTest compares the instance passed
            // in here, so a decode only counts if the reader writes into that instance.
            reader.Read(record, decoder);
        }
        catch (Exception err)
        {
            s_debugError = string.Format("Error: {0}\n\n", err.ToString());
            Debug.LogError(s_debugError);
        }

        // Collected after the try, so a partial log is returned alongside an error.
        var s_debugLog = (decoder as SerializerCommon).GetDebugLog();

        return string.Format("{0}{1}", s_debugError, s_debugLog);
    }

    /// <summary>
    /// Options for the PrettyJson run, with both UseTags and BeautifyNames on. PrettyJsonDecoder
    /// sets the same two flags; keep the pair in step so writing and reading run with identical
    /// settings.
    /// </summary>
    protected string PrettyJsonEncoder(Stream dataStream, Avro.Generic.DatumWriter<Avro.Specific.ISpecificRecord> writer, Avro.Specific.ISpecificRecord record)
    {
        var options = new SerializationOptions();
        options.UseTags = true;
        options.BeautifyNames = true;
        // DataStream is the only route by which the JSON encoder reaches the MemoryStream that
        // SerializationTest later copies and reads back.
        options.DataStream = dataStream;

        return JsonEncoder(dataStream, writer, record, options);
    }

    /// <summary>
    /// Reads with the same flags PrettyJsonEncoder wrote with; the stream here is the fresh copy
    /// SerializationTest built from the written bytes.
    /// </summary>
    protected string PrettyJsonDecoder(Stream dataStream, Avro.Generic.DatumReader<Avro.Specific.ISpecificRecord> reader, Avro.Specific.ISpecificRecord record)
    {
        var options = new SerializationOptions();
        options.UseTags = true;
        options.BeautifyNames = true;
        options.DataStream = dataStream;

        return JsonDecoder(dataStream, reader, record, options);
    }

    /// <summary>
    /// TaggedJson settings: tags on, name beautifying off, matched exactly by TaggedJsonDecoder.
    /// </summary>
    protected string TaggedJsonEncoder(Stream dataStream, Avro.Generic.DatumWriter<Avro.Specific.ISpecificRecord> writer, Avro.Specific.ISpecificRecord record)
    {
        var options = new SerializationOptions();
        options.UseTags = true;
        options.BeautifyNames = false;
        options.DataStream = dataStream;

        return JsonEncoder(dataStream, writer, record, options);
    }

    /// <summary>
    /// Same flags as TaggedJsonEncoder, so the decoder reads under the settings the data was
    /// written with.
    /// </summary>
    protected string TaggedJsonDecoder(Stream dataStream, Avro.Generic.DatumReader<Avro.Specific.ISpecificRecord> reader, Avro.Specific.ISpecificRecord record)
    {
        var options = new SerializationOptions();
        options.UseTags = true;
        options.BeautifyNames = false;
        options.DataStream = dataStream;

        return JsonDecoder(dataStream, reader, record, options);
    }

    /// <summary>
    /// NormalJson settings: both flags off, the plain baseline among the three JSON runs.
    /// </summary>
    protected string NormalJsonEncoder(Stream dataStream, Avro.Generic.DatumWriter<Avro.Specific.ISpecificRecord> writer, Avro.Specific.ISpecificRecord record)
    {
        var options = new SerializationOptions();
        options.UseTags = false;
        options.BeautifyNames = false;
        options.DataStream = dataStream;

        return JsonEncoder(dataStream, writer, record, options);
    }

    /// <summary>
    /// Same flags as NormalJsonEncoder; only DataStream differs, pointing at the copied stream.
    /// </summary>
    protected string NormalJsonDecoder(Stream dataStream, Avro.Generic.DatumReader<Avro.Specific.ISpecificRecord> reader, Avro.Specific.ISpecificRecord record)
    {
        var options = new SerializationOptions();
        options.UseTags = false;
        options.BeautifyNames = false;
        options.DataStream = dataStream;

        return JsonDecoder(dataStream, reader, record, options);
    }

    /// <summary>
    /// Binary write path. No debug log is produced here, so s_debugLog stays empty and the result
    /// is either an empty string on success or the "Error: ...\n\n" text.
    /// </summary>
    protected string BinaryEncoder(Stream dataStream, Avro.Generic.DatumWriter<Avro.Specific.ISpecificRecord> writer, Avro.Specific.ISpecificRecord record)
    {
        string s_debugLog = String.Empty;
        string s_debugError = String.Empty;

        try
        {
            // The encoder is created inside the try, so a failing constructor is reported the same
            // way as a failing Write.
            var encoder = new BinaryEncoder(dataStream);

            writer.Write(record, encoder);
        }
        catch (Exception err)
        {
            s_debugError = string.Format("Error: {0}\n\n", err.ToString());
            Debug.LogError(s_debugError);
        }

        return string.Format("{0}{1}", s_debugError, s_debugLog);
    }

    /// <summary>
    /// Binary read path with the same shape as BinaryEncoder: the record passed in is filled in
    /// place and the return value is empty or error text.
    /// </summary>
    protected string BinaryDecoder(Stream dataStream, Avro.Generic.DatumReader<Avro.Specific.ISpecificRecord> reader, Avro.Specific.ISpecificRecord record)
    {
        string s_debugLog = String.Empty;
        string s_debugError = String.Empty;

        try
        {
            // Reads from the stream's current position; SerializationTest passes a new
            // MemoryStream over the written bytes, which starts at position 0.
            var decoder = new BinaryDecoder(dataStream);

            reader.Read(record, decoder);
        }
        catch (Exception err)
        {
            s_debugError = string.Format("Error: {0}\n\n", err.ToString());
            Debug.LogError(s_debugError);
        }

        return string.Format("{0}{1}", s_debugError, s_debugLog);
    }

    /// <summary>
    /// The Conditional attribute makes the compiler drop every call to this method, including
    /// evaluation of its arguments, unless EDITOR_NOT_DEVICE_ONLY is defined where the call is
    /// compiled; without the symbol, the path formatting and ToString calls in SerializationTest
    /// are never executed.
    /// </summary>
    [System.Diagnostics.Conditional("EDITOR_NOT_DEVICE_ONLY")]
    protected void WriteFile(string path, string contents)
    {
    }

    /// <summary>
    /// Performs one round trip: populate a source object, encode it into a MemoryStream, copy the
    /// bytes into a new stream, decode into a blank object of the same type, then compare. The
    /// strings returned by encode and decode only feed the result files; pass or fail is decided
    /// solely by the Equals check at the end, which throws with both objects and the reported
    /// differences.
    /// </summary>
    protected void SerializationTest(string testName, Func<Stream, DatumWriter<Avro.Specific.ISpecificRecord>, Avro.Specific.ISpecificRecord, string> encode, Func<Stream, DatumReader<Avro.Specific.ISpecificRecord>, Avro.Specific.ISpecificRecord, string> decode)
    {
        string outputDirectory = "UnitTestResults";
        var testObject = new Avro.UnitTest.TestSerializationObject();
        // Init fills the source object, while unpackedObject stays as constructed, so any field
        // the decoder fails to set shows up as a difference in the final comparison.
        testObject.Init();

        var unpackedObject = new Avro.UnitTest.TestSerializationObject();

        MemoryStream dataStream = new MemoryStream();

        // The writer comes from the schema service for the populated object and is passed to
        // encode together with the still-empty stream.
        var writer = ServiceProvider.Current.GetRequiredService<AvroSchemaService>().GetWriter(testObject);
        var encodeResults = encode(dataStream, writer, testObject);
        
        // After writing, the stream's Position sits at the end. ToArray copies the full contents
        // regardless of Position, and the new MemoryStream starts at 0, so the decoder reads from
        // the first byte; if encoding wrote 40 bytes, reading the old stream would start at offset
        // 40 and find nothing.
        dataStream = new MemoryStream(dataStream.ToArray());

        // The reader is given the source object's own Schema, so this round trip uses the same
        // schema on both sides rather than resolving between two different schemas.
        var reader = ServiceProvider.Current.GetRequiredService<AvroSchemaService>().GetReader(testObject.Schema, testObject);
        var decodeResults = decode(dataStream, reader, unpackedObject);

        // Each name carries the test name twice plus a numeric prefix so the four files of one run
        // sort together, for Binary from "[Binary] 2_testObject_Binary.txt" through "[Binary]
        // 5_unpackedObject_Binary.txt".
        WriteFile(Path.Combine(outputDirectory, string.Format("[{0}] 2_testObject_{0}.txt", testName)), testObject.ToString());
        WriteFile(Path.Combine(outputDirectory, string.Format("[{0}] 3_encodeResults_{0}.json", testName)), encodeResults);
        WriteFile(Path.Combine(outputDirectory, string.Format("[{0}] 4_decodeResults_{0}.json", testName)), decodeResults);
        WriteFile(Path.Combine(outputDirectory, string.Format("[{0}] 5_unpackedObject_{0}.txt", testName)), unpackedObject.ToString());

        string differences;
        // Equals with an out parameter reports what differs; a false result throws here, which
        // also stops Start from running any later format.
        if (!testObject.Equals(unpackedObject, out differences))
        {
            throw new System.Exception(string.Format("[{0}-MEMORY]Deserialization failed!\ntestObject: {1}\n\nunpackedObject: {2}\n\nReason: {3}", testName, testObject.ToString(), unpackedObject.ToString(), differences));
        }

        // Reached only when the two objects match; encode or decode errors that were logged
        // earlier but still left equal objects do not prevent this message.
        Debug.LogFormat("[{0}] Successful", testName);
    }
}

#region Schema Evolution Classes - For testing purpose only
namespace Avro.UnitTest
{
    /// <summary>
    /// The records below are for testing schema evolution and data
    /// migration.
    /// </summary>
    public class SchemaEvolution_AddField_AddedRecord : Avro.Specific.ISpecificRecord
    {
        /// <summary>
        /// Record with a single string field whose own schema default is "nested field default
        /// value 1". The same definition is written out again inside
        /// SchemaEvolution_AddField_record's schema, so a change to either copy has to be made to
        /// both or the two parsed schemas describe different types under one full name. Because
        /// Schema.Parse runs in a static initializer, a parse failure surfaces as a
        /// TypeInitializationException on first use of the class.
        /// </summary>
        public static Schema _SCHEMA = Schema.Parse("{\"type\":\"record\",\"name\":\"SchemaEvolution_AddField_AddedRecord\",\"namespace\":\"Avro.UnitTest\",\"fields\":[{\"name\":\"m_nestedField1\",\"default\":\"nested field default value 1\",\"type\":\"string\"}]}");
        private string _m_nestedField1;
        /// <summary>
        /// Returns the shared static schema, so every instance reports the same Schema object.
        /// </summary>
        public virtual Schema Schema
        {
            get
            {
                return SchemaEvolution_AddField_AddedRecord._SCHEMA;
            }
        }
        public string m_nestedField1
        {
            get
            {
                return this._m_nestedField1;
            }
            set
            {
                this._m_nestedField1 = value;
            }
        }
        /// <summary>
        /// Position 0 is the only valid index, matching the single field in the schema; any other
        /// index throws AvroRuntimeException naming it, for example Get(1) gives "Bad index 1 in
        /// Get()".
        /// </summary>
        public virtual object Get(int fieldPos)
        {
            switch (fieldPos)
            {
                case 0: return this.m_nestedField1;
                default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
            };
        }
        /// <summary>
        /// Casts the incoming object to string; a value of any other type throws
        /// InvalidCastException, while null passes the cast and is stored.
        /// </summary>
        public virtual void Put(int fieldPos, object fieldValue)
        {
            switch (fieldPos)
            {
                case 0: this.m_nestedField1 = (System.String)fieldValue; break;
                default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
            };
        }
    }

    public class SchemaEvolution_AddField_FixedTest : Avro.Specific.SpecificFixed
    {
        /// <summary>
        /// Fixed type of 16 bytes. The size appears in three places, this schema, fixedSize handed
        /// to the SpecificFixed base constructor, and the inline definition in
        /// SchemaEvolution_AddField_fixed's schema, and all three have to agree.
        /// </summary>
        public static Schema _SCHEMA = Schema.Parse("{\"type\":\"fixed\",\"name\":\"SchemaEvolution_AddField_FixedTest\",\"namespace\":\"Avro.UnitTest\",\"size\":16}");
        /// <summary>
        /// Static so it can be passed to the base constructor, which runs before any instance field
        /// exists.
        /// </summary>
        private static uint fixedSize = 16;
        public SchemaEvolution_AddField_FixedTest() : base(fixedSize) { }

        /// <summary>
        /// Each instance reports the parsed static fixed schema rather than anything derived from
        /// its contents.
        /// </summary>
        public override Schema Schema { get { return SchemaEvolution_AddField_FixedTest._SCHEMA; } }
        /// <summary>
        /// Exposes the same 16 without needing an instance.
        /// </summary>
        public static uint FixedSize { get { return fixedSize; } }
    }

    public class SchemaEvolution_AddField_Initial : Avro.Specific.ISpecificRecord
    {
        /// <summary>
        /// Base record with two fields and no defaults: m_field1, a string, at position 0 and
        /// m_field3, a long, at position 1. Each AddField variant below keeps both and inserts
        /// m_field2 between them, which moves m_field3 to position 2 there; Get and Put positions
        /// follow each class's own schema order, not the field names.
        /// </summary>
        public static Schema _SCHEMA = Schema.Parse("{\"type\":\"record\",\"name\":\"SchemaEvolution_AddField_Initial\",\"namespace\":\"Avro.UnitTest\",\"fields\":[{\"name\":\"m_field1\",\"type\":\"string\"},{\"name\":\"m_field3\",\"type\":\"long\"}]}");
        private string _m_field1;
        private long _m_field3;
        public virtual Schema Schema
        {
            get
            {
                return SchemaEvolution_AddField_Initial._SCHEMA;
            }
        }
        public string m_field1
        {
            get
            {
                return this._m_field1;
            }
            set
            {
                this._m_field1 = value;
            }
        }
        public long m_field3
        {
            get
            {
                return this._m_field3;
            }
            set
            {
                this._m_field3 = value;
            }
        }
        /// <summary>
        /// Returns m_field3 boxed as a long, so a caller unboxing the result must use long.
        /// </summary>
        public virtual object Get(int fieldPos)
        {
            switch (fieldPos)
            {
                case 0: return this.m_field1;
                case 1: return this.m_field3;
                default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
            };
        }
        /// <summary>
        /// Unboxing requires the exact boxed type: Put(1, 5L) works, but Put(1, 5) with a boxed int
        /// throws InvalidCastException because an object holding Int32 cannot be unboxed to Int64.
        /// </summary>
        public virtual void Put(int fieldPos, object fieldValue)
        {
            switch (fieldPos)
            {
                case 0: this.m_field1 = (System.String)fieldValue; break;
                case 1: this.m_field3 = (System.Int64)fieldValue; break;
                default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
            };
        }
    }

    public class SchemaEvolution_AddField_array : Avro.Specific.ISpecificRecord
    {
        /// <summary>
        /// Adds m_field2 as an int array with default [1,2,3]. Under Avro schema resolution, data
        /// written with the base schema and read through this one gets that default for the missing
        /// field.
        /// </summary>
        public static Schema _SCHEMA = Schema.Parse("{\"type\":\"record\",\"name\":\"SchemaEvolution_AddField_array\",\"namespace\":\"Avro.UnitTest\",\"fields\":[{\"name\":\"m_field1\",\"type\":\"string\"},{\"name\":\"m_field2\",\"default\":[1,2,3],\"type\":{\"type\":\"array\",\"items\":\"int\"}},{\"name\":\"m_field3\",\"type\":\"long\"}]}");
        private string _m_field1;
        /// <summary>
        /// Held as List&lt;int&gt;; Put casts directly to that type, so only a List&lt;int&gt; can
        /// be stored through the position-based path.
        /// </summary>
        private List<int> _m_field2;
        private long _m_field3;
        public virtual Schema Schema
        {
            get
            {
                return SchemaEvolution_AddField_array._SCHEMA;
            }
        }
        public string m_field1
        {
            get
            {
                return this._m_field1;
            }
            set
            {
                this._m_field1 = value;
            }
        }
        public List<int> m_field2
        {
            get
            {
                return this._m_field2;
            }
            set
            {
                this._m_field2 = value;
            }
        }
        public long m_field3
        {
            get
            {
                return this._m_field3;
            }
            set
            {
                this._m_field3 = value;
            }
        }
        /// <summary>
        /// Index order 0, 1, 2 matches the schema's field order; this switch is the only mapping
        /// between Avro positions and properties, so reordering fields in the schema requires
        /// reordering these cases too.
        /// </summary>
        public virtual object Get(int fieldPos)
        {
            switch (fieldPos)
            {
                case 0: return this.m_field1;
                case 1: return this.m_field2;
                case 2: return this.m_field3;
                default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
            };
        }
        public virtual void Put(int fieldPos, object fieldValue)
        {
            switch (fieldPos)
            {
                case 0: this.m_field1 = (System.String)fieldValue; break;
                // A null value passes this cast and is stored, leaving m_field2 unset.
                case 1: this.m_field2 = (List<int>)fieldValue; break;
                case 2: this.m_field3 = (System.Int64)fieldValue; break;
                default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
            };
        }
    }

    public class SchemaEvolution_AddField_boolean : Avro.Specific.ISpecificRecord
    {
        /// <summary>
        /// Adds m_field2 as a boolean with default true, placed between the two base fields.
        /// </summary>
        public static Schema _SCHEMA = Schema.Parse("{\"type\":\"record\",\"name\":\"SchemaEvolution_AddField_boolean\",\"namespace\":\"Avro.UnitTest\",\"fields\":[{\"name\":\"m_field1\",\"type\":\"string\"},{\"name\":\"m_field2\",\"default\":true,\"type\":\"boolean\"},{\"name\":\"m_field3\",\"type\":\"long\"}]}");
        private string _m_field1;
        private bool _m_field2;
        private long _m_field3;
        public virtual Schema Schema
        {
            get
            {
                return SchemaEvolution_AddField_boolean._SCHEMA;
            }
        }
        public string m_field1
        {
            get
            {
                return this._m_field1;
            }
            set
            {
                this._m_field1 = value;
            }
        }
        public bool m_field2
        {
            get
            {
                return this._m_field2;
            }
            set
            {
                this._m_field2 = value;
            }
        }
        public long m_field3
        {
            get
            {
                return this._m_field3;
            }
            set
            {
                this._m_field3 = value;
            }
        }
        public virtual object Get(int fieldPos)
        {
            switch (fieldPos)
            {
                case 0: return this.m_field1;
                case 1: return this.m_field2;
                case 2: return this.m_field3;
                default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
            };
        }
        public virtual void Put(int fieldPos, object fieldValue)
        {
            switch (fieldPos)
            {
                case 0: this.m_field1 = (System.String)fieldValue; break;
                // Same exact-type unboxing rule as the other value fields: only a boxed bool is
                // accepted at position 1.
                case 1: this.m_field2 = (System.Boolean)fieldValue; break;
                case 2: this.m_field3 = (System.Int64)fieldValue; break;
                default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
            };
        }
    }

    public class SchemaEvolution_AddField_bytes : Avro.Specific.ISpecificRecord
    {
        /// <summary>
        /// Adds m_field2 of Avro type bytes with a string default in the schema; the value is held
        /// as byte[].
        /// </summary>
        public static Schema _SCHEMA = Schema.Parse("{\"type\":\"record\",\"name\":\"SchemaEvolution_AddField_bytes\",\"namespace\":\"Avro.UnitTest\",\"fields\":[{\"name\":\"m_field1\",\"type\":\"string\"},{\"name\":\"m_field2\",\"default\":\"\\u000000FF\",\"type\":\"bytes\"},{\"name\":\"m_field3\",\"type\":\"long\"}]}");
        private string _m_field1;
        private byte[] _m_field2;
        private long _m_field3;
        public virtual Schema Schema
        {
            get
            {
                return SchemaEvolution_AddField_bytes._SCHEMA;
            }
        }
        public string m_field1
        {
            get
            {
                return this._m_field1;
            }
            set
            {
                this._m_field1 = value;
            }
        }
        public byte[] m_field2
        {
            get
            {
                return this._m_field2;
            }
            set
            {
                this._m_field2 = value;
            }
        }
        public long m_field3
        {
            get
            {
                return this._m_field3;
            }
            set
            {
                this._m_field3 = value;
            }
        }
        public virtual object Get(int fieldPos)
        {
            switch (fieldPos)
            {
                case 0: return this.m_field1;
                case 1: return this.m_field2;
                case 2: return this.m_field3;
                default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
            };
        }
        public virtual void Put(int fieldPos, object fieldValue)
        {
            switch (fieldPos)
            {
                case 0: this.m_field1 = (System.String)fieldValue; break;
                // Array cast: null is stored as is, and any value that is not a byte[] throws
                // InvalidCastException.
                case 1: this.m_field2 = (byte[])fieldValue; break;
                case 2: this.m_field3 = (System.Int64)fieldValue; break;
                default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
            };
        }
    }

    public class SchemaEvolution_AddField_double : Avro.Specific.ISpecificRecord
    {
        /// <summary>
        /// Adds m_field2 as a double with default 4.8.
        /// </summary>
        public static Schema _SCHEMA = Schema.Parse("{\"type\":\"record\",\"name\":\"SchemaEvolution_AddField_double\",\"namespace\":\"Avro.UnitTest\",\"fields\":[{\"name\":\"m_field1\",\"type\":\"string\"},{\"name\":\"m_field2\",\"default\":4.8,\"type\":\"double\"},{\"name\":\"m_field3\",\"type\":\"long\"}]}");
        private string _m_field1;
        private double _m_field2;
        private long _m_field3;
        public virtual Schema Schema
        {
            get
            {
                return SchemaEvolution_AddField_double._SCHEMA;
            }
        }
        public string m_field1
        {
            get
            {
                return this._m_field1;
            }
            set
            {
                this._m_field1 = value;
            }
        }
        public double m_field2
        {
            get
            {
                return this._m_field2;
            }
            set
            {
                this._m_field2 = value;
            }
        }
        public long m_field3
        {
            get
            {
                return this._m_field3;
            }
            set
            {
                this._m_field3 = value;
            }
        }
        public virtual object Get(int fieldPos)
        {
            switch (fieldPos)
            {
                case 0: return this.m_field1;
                case 1: return this.m_field2;
                case 2: return this.m_field3;
                default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
            };
        }
        public virtual void Put(int fieldPos, object fieldValue)
        {
            switch (fieldPos)
            {
                case 0: this.m_field1 = (System.String)fieldValue; break;
                // A boxed float at this position throws, since unboxing to Double needs a boxed
                // Double and performs no widening conversion.
                case 1: this.m_field2 = (System.Double)fieldValue; break;
                case 2: this.m_field3 = (System.Int64)fieldValue; break;
                default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
            };
        }
    }

    public class SchemaEvolution_AddField_fixed : Avro.Specific.ISpecificRecord
    {
        /// <summary>
        /// m_field2 uses the 16-byte fixed type, defined inline here under the same full name as
        /// SchemaEvolution_AddField_FixedTest, with a string default in the schema.
        /// </summary>
        public static Schema _SCHEMA = Schema.Parse("{\"type\":\"record\",\"name\":\"SchemaEvolution_AddField_fixed\",\"namespace\":\"Avro.UnitTest\",\"fields\":[{\"name\":\"m_field1\",\"type\":\"string\"},{\"name\":\"m_field2\",\"default\":\"00FF00FF00FF00FF\",\"type\":{\"type\":\"fixed\",\"name\":\"SchemaEvolution_AddField_FixedTest\",\"namespace\":\"Avro.UnitTest\",\"size\":16}},{\"name\":\"m_field3\",\"type\":\"long\"}]}");
        private string _m_field1;
        /// <summary>
        /// Held as the fixed class, so Put's cast succeeds only for an instance of that class or a
        /// subclass of it.
        /// </summary>
        private SchemaEvolution_AddField_FixedTest _m_field2;
        private long _m_field3;
        public virtual Schema Schema
        {
            get
            {
                return SchemaEvolution_AddField_fixed._SCHEMA;
            }
        }
        public string m_field1
        {
            get
            {
                return this._m_field1;
            }
            set
            {
                this._m_field1 = value;
            }
        }
        public SchemaEvolution_AddField_FixedTest m_field2
        {
            get
            {
                return this._m_field2;
            }
            set
            {
                this._m_field2 = value;
            }
        }
        public long m_field3
        {
            get
            {
                return this._m_field3;
            }
            set
            {
                this._m_field3 = value;
            }
        }
        public virtual object Get(int fieldPos)
        {
            switch (fieldPos)
            {
                case 0: return this.m_field1;
                case 1: return this.m_field2;
                case 2: return this.m_field3;
                default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
            };
        }
        public virtual void Put(int fieldPos, object fieldValue)
        {
            switch (fieldPos)
            {
                case 0: this.m_field1 = (System.String)fieldValue; break;
                case 1: this.m_field2 = (SchemaEvolution_AddField_FixedTest)fieldValue; break;
                case 2: this.m_field3 = (System.Int64)fieldValue; break;
                default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
            };
        }
    }

    public class SchemaEvolution_AddField_float : Avro.Specific.ISpecificRecord
    {
        /// <summary>
        /// Adds m_field2 as a float with default 2.5.
        /// </summary>
        public static Schema _SCHEMA = Schema.Parse("{\"type\":\"record\",\"name\":\"SchemaEvolution_AddField_float\",\"namespace\":\"Avro.UnitTest\",\"fields\":[{\"name\":\"m_field1\",\"type\":\"string\"},{\"name\":\"m_field2\",\"default\":2.5,\"type\":\"float\"},{\"name\":\"m_field3\",\"type\":\"long\"}]}");
        private string _m_field1;
        private float _m_field2;
        private long _m_field3;
        public virtual Schema Schema
        {
            get
            {
                return SchemaEvolution_AddField_float._SCHEMA;
            }
        }
        public string m_field1
        {
            get
            {
                return this._m_field1;
            }
            set
            {
                this._m_field1 = value;
            }
        }
        public float m_field2
        {
            get
            {
                return this._m_field2;
            }
            set
            {
                this._m_field2 = value;
            }
        }
        public long m_field3
        {
            get
            {
                return this._m_field3;
            }
            set
            {
                this._m_field3 = value;
            }
        }
        public virtual object Get(int fieldPos)
        {
            switch (fieldPos)
            {
                case 0: return this.m_field1;
                case 1: return this.m_field2;
                case 2: return this.m_field3;
                default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
            };
        }
        public virtual void Put(int fieldPos, object fieldValue)
        {
            switch (fieldPos)
            {
                case 0: this.m_field1 = (System.String)fieldValue; break;
                // Only a boxed Single is accepted; a boxed double holding 2.5 would still fail the
                // unboxing cast.
                case 1: this.m_field2 = (System.Single)fieldValue; break;
                case 2: this.m_field3 = (System.Int64)fieldValue; break;
                default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
            };
        }
    }

    public class SchemaEvolution_AddField_int : Avro.Specific.ISpecificRecord
    {
        /// <summary>
        /// Adds m_field2 as an int with default 2.
        /// </summary>
        public static Schema _SCHEMA = Schema.Parse("{\"type\":\"record\",\"name\":\"SchemaEvolution_AddField_int\",\"namespace\":\"Avro.UnitTest\",\"fields\":[{\"name\":\"m_field1\",\"type\":\"string\"},{\"name\":\"m_field2\",\"default\":2,\"type\":\"int\"},{\"name\":\"m_field3\",\"type\":\"long\"}]}");
        private string _m_field1;
        private int _m_field2;
        private long _m_field3;
        public virtual Schema Schema
        {
            get
            {
                return SchemaEvolution_AddField_int._SCHEMA;
            }
        }
        public string m_field1
        {
            get
            {
                return this._m_field1;
            }
            set
            {
                this._m_field1 = value;
            }
        }
        public int m_field2
        {
            get
            {
                return this._m_field2;
            }
            set
            {
                this._m_field2 = value;
            }
        }
        public long m_field3
        {
            get
            {
                return this._m_field3;
            }
            set
            {
                this._m_field3 = value;
            }
        }
        public virtual object Get(int fieldPos)
        {
            switch (fieldPos)
            {
                case 0: return this.m_field1;
                case 1: return this.m_field2;
                case 2: return this.m_field3;
                default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
            };
        }
        public virtual void Put(int fieldPos, object fieldValue)
        {
            switch (fieldPos)
            {
                case 0: this.m_field1 = (System.String)fieldValue; break;
                // Position 1 needs a boxed Int32 and position 2 a boxed Int64, so swapping the two
                // values between the cases throws at runtime rather than converting.
                case 1: this.m_field2 = (System.Int32)fieldValue; break;
                case 2: this.m_field3 = (System.Int64)fieldValue; break;
                default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
            };
        }
    }

    public class SchemaEvolution_AddField_long : Avro.Specific.ISpecificRecord
    {
        /// <summary>
        /// m_field2 is a long with default 4, which makes this the only variant where positions 1
        /// and 2 share a type; a swap of those two Put cases would still cast without error, so
        /// their order is checked only against the schema.
        /// </summary>
        public static Schema _SCHEMA = Schema.Parse("{\"type\":\"record\",\"name\":\"SchemaEvolution_AddField_long\",\"namespace\":\"Avro.UnitTest\",\"fields\":[{\"name\":\"m_field1\",\"type\":\"string\"},{\"name\":\"m_field2\",\"default\":4,\"type\":\"long\"},{\"name\":\"m_field3\",\"type\":\"long\"}]}");
        private string _m_field1;
        private long _m_field2;
        private long _m_field3;
        public virtual Schema Schema
        {
            get
            {
                return SchemaEvolution_AddField_long._SCHEMA;
            }
        }
        public string m_field1
        {
            get
            {
                return this._m_field1;
            }
            set
            {
                this._m_field1 = value;
            }
        }
        public long m_field2
        {
            get
            {
                return this._m_field2;
            }
            set
            {
                this._m_field2 = value;
            }
        }
        public long m_field3
        {
            get
            {
                return this._m_field3;
            }
            set
            {
                this._m_field3 = value;
            }
        }
        public virtual object Get(int fieldPos)
        {
            switch (fieldPos)
            {
                case 0: return this.m_field1;
                case 1: return this.m_field2;
                case 2: return this.m_field3;
                default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
            };
        }
        public virtual void Put(int fieldPos, object fieldValue)
        {
            switch (fieldPos)
            {
                case 0: this.m_field1 = (System.String)fieldValue; break;
                case 1: this.m_field2 = (System.Int64)fieldValue; break;
                case 2: this.m_field3 = (System.Int64)fieldValue; break;
                default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
            };
        }
    }

    public class SchemaEvolution_AddField_map : Avro.Specific.ISpecificRecord
    {
        /// <summary>
        /// Adds m_field2 as a map of int values with default {"one":1,"two":2,"three":3}; Avro map
        /// keys are strings, hence Dictionary&lt;string, int&gt;.
        /// </summary>
        public static Schema _SCHEMA = Schema.Parse("{\"type\":\"record\",\"name\":\"SchemaEvolution_AddField_map\",\"namespace\":\"Avro.UnitTest\",\"fields\":[{\"name\":\"m_field1\",\"type\":\"string\"},{\"name\":\"m_field2\",\"default\":{\"one\":1,\"two\":2,\"three\":3},\"type\":{\"type\":\"map\",\"values\":\"int\"}},{\"name\":\"m_field3\",\"type\":\"long\"}]}");
        private string _m_field1;
        private Dictionary<string, int> _m_field2;
        private long _m_field3;
        public virtual Schema Schema
        {
            get
            {
                return SchemaEvolution_AddField_map._SCHEMA;
            }
        }
        public string m_field1
        {
            get
            {
                return this._m_field1;
            }
            set
            {
                this._m_field1 = value;
            }
        }
        public Dictionary<string, int> m_field2
        {
            get
            {
                return this._m_field2;
            }
            set
            {
                this._m_field2 = value;
            }
        }
        public long m_field3
        {
            get
            {
                return this._m_field3;
            }
            set
            {
                this._m_field3 = value;
            }
        }
        public virtual object Get(int fieldPos)
        {
            switch (fieldPos)
            {
                case 0: return this.m_field1;
                case 1: return this.m_field2;
                case 2: return this.m_field3;
                default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
            };
        }
        public virtual void Put(int fieldPos, object fieldValue)
        {
            switch (fieldPos)
            {
                case 0: this.m_field1 = (System.String)fieldValue; break;
                // The cast requires exactly a Dictionary<string, int> or a subclass; another
                // IDictionary implementation throws InvalidCastException.
                case 1: this.m_field2 = (Dictionary<string, int>)fieldValue; break;
                case 2: this.m_field3 = (System.Int64)fieldValue; break;
                default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
            };
        }
    }

    public class SchemaEvolution_AddField_record : Avro.Specific.ISpecificRecord
    {
        /// <summary>
        /// m_field2 is the nested SchemaEvolution_AddField_AddedRecord. Its default here, with
        /// m_nestedField1 set to "nested field default value 2", differs from the nested field's
        /// own default "nested field default value 1": under Avro resolution the outer default
        /// applies when m_field2 is missing altogether, the inner one when a present m_field2 lacks
        /// m_nestedField1.
        /// </summary>
        public static Schema _SCHEMA = Schema.Parse("{\"type\":\"record\",\"name\":\"SchemaEvolution_AddField_record\",\"namespace\":\"Avro.UnitTest\",\"fields\":[{\"name\":\"m_field1\",\"type\":\"string\"},{\"name\":\"m_field2\",\"default\":{\"m_nestedField1\":\"nested field default value 2\"},\"type\":{\"type\":\"record\",\"name\":\"SchemaEvolution_AddField_AddedRecord\",\"namespace\":\"Avro.UnitTest\",\"fields\":[{\"name\":\"m_nestedField1\",\"default\":\"nested field default value 1\",\"type\":\"string\"}]}},{\"name\":\"m_field3\",\"type\":\"long\"}]}");
        private string _m_field1;
        /// <summary>
        /// Holds the nested specific record itself, so reading and writing this field go through
        /// that class's own Get and Put.
        /// </summary>
        private SchemaEvolution_AddField_AddedRecord _m_field2;
        private long _m_field3;
        public virtual Schema Schema
        {
            get
            {
                return SchemaEvolution_AddField_record._SCHEMA;
            }
        }
        public string m_field1
        {
            get
            {
                return this._m_field1;
            }
            set
            {
                this._m_field1 = value;
            }
        }
        public SchemaEvolution_AddField_AddedRecord m_field2
        {
            get
            {
                return this._m_field2;
            }
            set
            {
                this._m_field2 = value;
            }
        }
        public long m_field3
        {
            get
            {
                return this._m_field3;
            }
            set
            {
                this._m_field3 = value;
            }
        }
        public virtual object Get(int fieldPos)
        {
            switch (fieldPos)
            {
                case 0: return this.m_field1;
                case 1: return this.m_field2;
                case 2: return this.m_field3;
                default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Get()");
            };
        }
        public virtual void Put(int fieldPos, object fieldValue)
        {
            switch (fieldPos)
            {
                case 0: this.m_field1 = (System.String)fieldValue; break;
                // Requires an AddedRecord instance; any other record object at this position fails
                // the cast.
                case 1: this.m_field2 = (SchemaEvolution_AddField_AddedRecord)fieldValue; break;
                case 2: this.m_field3 = (System.Int64)fieldValue; break;
                default: throw new AvroRuntimeException("Bad index " + fieldPos + " in Put()");
            };
        }
    }
}
#endregion
