/*
 * Provides the default copy buffer size and a stream copy that reuses a buffer supplied by the
 * caller.
 */
using System.IO;
using Turbine;

namespace GameShared.Serialization
{
    public static class SerializationExtensions
    {
        public static readonly int DEFAULT_OUTPUT_BUFFER_SIZE = 4096;
        
        public static void CopyTo(this Stream input, Stream output, byte[] buffer)
        {
            int bytesRead;

            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }

            // After copying, output is flushed and rewound to its start. It must therefore support
            // seeking.
            output.Flush();
            output.Seek( 0, SeekOrigin.Begin );
        }
    }
}
