/*
 * Adapts stream-based object reading and writing to BinaryReader and BinaryWriter. Each public
 * Read or Write call derives a reader- or writer-specific context from the one given, wraps the
 * stream, and hands the binary reader or writer to an abstract overload that subclasses implement.
 * The text encoding is fixed at construction and defaults to UTF-8 when none is passed.
 */
using System;
using System.IO;
using Turbine.DependencyInjection;
using System.Text;

namespace Turbine.IO
{
    public abstract class BinaryObjectFormat : ObjectFormat, IBinaryObjectFormat
    {
        public Encoding Encoding { get; }

        public BinaryObjectFormat(Action<IServiceCollection> configureServices = null, Encoding encoding = null) : base(configureServices)
        {
            Encoding = encoding ?? Encoding.UTF8;
        }

        public BinaryObjectFormat(Action<IServiceCollection> configureReaderServices, Action<IServiceCollection> configureWriterServices, Encoding encoding = null) : base(configureReaderServices, configureWriterServices)
        {
            Encoding = encoding ?? Encoding.UTF8;
        }

        public override object Read(ISerializationContext context, Stream stream)
        {
            var readerContext = CreateReaderSerializationContext(context);
            // BinaryReader disposes the stream it receives when its using block ends, so it is
            // given the DetachedStream wrapper rather than the caller's stream; Write does the
            // same with BinaryWriter.
            using (var detachedStream = new DetachedStream(stream))
            using (var reader = new BinaryReader(detachedStream, Encoding))
            {
                return Read(readerContext, reader);
            }
        }

        public override void Write(ISerializationContext context, Stream stream, object instance)
        {
            var writerContext = CreateWriterSerializationContext(context);
            using (var detachedStream = new DetachedStream(stream))
            using (var writer = new BinaryWriter(detachedStream, Encoding))
            {
                Write(writerContext, writer, instance);
            }
        }

        public abstract object Read(ISerializationContext context, BinaryReader reader);
        public abstract void Write(ISerializationContext context, BinaryWriter writer, object instance);
    }
}
