/*
 * Caches Avro datum writers by writer schema, and datum readers by the pair of writer and reader
 * schemas. Each one is created the first time it is asked for, and the same instance is returned
 * afterwards. The record overloads take the schema from the record; for readers that schema is the
 * reader schema, so data written under writerSchema is resolved into the record's shape.
 */
using Avro;
using Avro.IO;
using Avro.Specific;
using System.Collections.Generic;
using Turbine;


namespace GameShared
{
    public class AvroSchemaService
    {
        public SpecificDatumWriter<ISpecificRecord> GetWriter(ISpecificRecord record)
        {
            return this.GetWriter(record.Schema);
        }

        public SpecificDatumWriter<ISpecificRecord> GetWriter(Schema writerSchema)
        {
            SpecificDatumWriter<ISpecificRecord> writer;
            if (!m_writers.TryGetValue(writerSchema, out writer))
            {
                writer = new SpecificDatumWriter<ISpecificRecord>(writerSchema);
                m_writers.Add(writerSchema, writer);
            }
            return writer;
        }

        public SpecificDatumReader<ISpecificRecord> GetReader(Schema writerSchema, ISpecificRecord record)
        {
            return this.GetReader(writerSchema, record.Schema);
        }

        public SpecificDatumReader<ISpecificRecord> GetReader(Schema writerSchema, Schema readerSchema)
        {
            // Readers are keyed by both schemas because the same writer schema, read into
            // different reader schemas, needs different resolution.
            SchemaPair key = new SchemaPair(writerSchema, readerSchema);
            SpecificDatumReader<ISpecificRecord> reader;
            if (!m_readers.TryGetValue(key, out reader))
            {
                reader = new SpecificDatumReader<ISpecificRecord>(writerSchema, readerSchema);
                m_readers.Add(key, reader);
            }
            return reader;
        }

        protected Dictionary<Schema, SpecificDatumWriter<ISpecificRecord>> m_writers = new Dictionary<Schema, SpecificDatumWriter<ISpecificRecord>>();
        protected Dictionary<SchemaPair, SpecificDatumReader<ISpecificRecord>> m_readers = new Dictionary<SchemaPair, SpecificDatumReader<ISpecificRecord>>();
    }
}
