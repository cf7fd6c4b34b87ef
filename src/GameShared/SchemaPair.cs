/*
 * Pairs an Avro writer schema with a reader schema so the pair can serve as a dictionary key; two
 * pairs match only when both of their schemas are equal.
 */
using System;
using Avro;

namespace GameShared
{
    /// <summary>
    /// A writer schema and reader schema pair, compared by both schemas, used as a cache key.
    /// </summary>
    public struct SchemaPair : IEquatable<SchemaPair>
    {
        public Schema WriterSchema { get; private set; }

        public Schema ReaderSchema { get; private set; }

        public SchemaPair(Schema writerSchema, Schema readerSchema)
        {
            WriterSchema = writerSchema;
            ReaderSchema = readerSchema;
        }

        public bool Equals(SchemaPair other)
        {
            // Static object.Equals counts two null schemas as equal and a null schema against a
            // non-null one as unequal.
            return Equals(WriterSchema, other.WriterSchema) && Equals(ReaderSchema, other.ReaderSchema);
        }

        public override bool Equals(object obj)
        {
            return obj is SchemaPair && Equals((SchemaPair)obj);
        }

        public override int GetHashCode()
        {
            int writerHash = WriterSchema == null ? 0 : WriterSchema.GetHashCode();
            int readerHash = ReaderSchema == null ? 0 : ReaderSchema.GetHashCode();
            // A null schema hashes as 0, consistent with Equals; multiplying the writer hash by
            // 397 makes (A, B) and (B, A) generally hash differently.
            return (writerHash * 397) ^ readerHash;
        }
    }
}
