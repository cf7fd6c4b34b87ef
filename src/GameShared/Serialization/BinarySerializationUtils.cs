/*
 * Encodes primitives with BitConverter, so the bytes follow the machine's byte order. Each value
 * goes either into a byte array at a given offset or straight to a stream. The array overloads
 * return the offset just past the bytes written, so calls chain as pos = PutInByteArray(a, buf,
 * pos); pos = PutInByteArray(b, buf, pos).
 */
using System;
using System.IO;

namespace GameShared.Serialization
{
    public static class BinarySerializationUtils
    {

        public static int PutInByteArray(byte input, byte[] memoryBuffer, int pos)
        {
            memoryBuffer[pos] = input;
            return pos + 1;
        }

        /// <summary>
        /// Example: a short put at pos 10 fills bytes 10 and 11 and returns 12. CopyTo throws
        /// ArgumentException if fewer than two bytes remain after pos.
        /// </summary>
        public static int PutInByteArray(short input, byte[] memoryBuffer, int pos)
        {
            byte[] bytes = BitConverter.GetBytes(input);
            bytes.CopyTo(memoryBuffer, pos);
            return pos + bytes.Length;
        }

        public static int PutInByteArray(int input, byte[] memoryBuffer, int pos)
        {
            byte[] bytes = BitConverter.GetBytes(input);
            bytes.CopyTo(memoryBuffer, pos);
            return pos + bytes.Length;
        }

        public static int PutInByteArray(long input, byte[] memoryBuffer, int pos)
        {
            byte[] bytes = BitConverter.GetBytes(input);
            bytes.CopyTo(memoryBuffer, pos);
            return pos + bytes.Length;
        }

        /// <summary>
        /// Writes the 4-byte IEEE 754 single-precision form of the value.
        /// </summary>
        public static int PutInByteArray(float input, byte[] memoryBuffer, int pos)
        {
            byte[] bytes = BitConverter.GetBytes(input);
            bytes.CopyTo(memoryBuffer, pos);
            return pos + bytes.Length;
        }
        
        /// <summary>
        /// The stream overloads return nothing; the stream's own position advances by 1, 2, 4 or 8
        /// bytes according to the type.
        /// </summary>
        public static void WriteToStream(byte input, Stream outputStream)
        {
            outputStream.WriteByte(input);
        }

        public static void WriteToStream(short input, Stream outputStream)
        {
            byte[] bytes = BitConverter.GetBytes(input);
            outputStream.Write(bytes, 0, sizeof(short));
        }

        public static void WriteToStream(int input, Stream outputStream)
        {
            byte[] bytes = BitConverter.GetBytes(input);
            outputStream.Write(bytes, 0, sizeof(int));
        }

        public static void WriteToStream(float input, Stream outputStream)
        {
            byte[] bytes = BitConverter.GetBytes(input);
            outputStream.Write(bytes, 0, sizeof(float));
        }

        public static void WriteToStream(long input, Stream outputStream)
        {
            byte[] bytes = BitConverter.GetBytes(input);
            outputStream.Write(bytes, 0, sizeof(long));
        }
    }
}
