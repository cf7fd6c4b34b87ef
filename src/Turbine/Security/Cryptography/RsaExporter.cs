using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Turbine.Security.Cryptography
{
    /// <summary>
    /// Provides concrete implementations for exporting <see cref="RSA"/> keys.
    /// </summary>
    public static class RsaExporter
    {
        /// <summary>
        /// Exports the public part of a RSA key container in PEM (base64) encoding.
        /// </summary>
        /// <param name="csp">The RSA CSP (cryptography service provider).</param>
        /// <param name="includePrivateData">If set to <c>true</c>, the private parameters are also exported from the provider; only the public part is written to the exported string.</param>
        /// <param name="useSectionDecorator">If set to <c>true</c>, a readable section comment will be added at the beginning and end of the exported string.</param>
        /// <returns>
        /// A key container in PEM format.
        /// </returns>
        public static string ExportPublicKeyPem(RSACryptoServiceProvider csp, bool includePrivateData = false, bool useSectionDecorator = false)
        {
            StringBuilder result = new StringBuilder();

            // Private parameters are read only when includePrivateData is true, but only Modulus
            // and Exponent are written below.
            RSAParameters parameters = csp.ExportParameters(includePrivateData);

            // Layout written: SEQUENCE { SEQUENCE { OID, NULL }, BIT STRING { SEQUENCE { modulus,
            // exponent } } }. Each part is built in its own stream because its length must be
            // written before its content.
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryWriter outerWriter = new BinaryWriter(stream);

                // PEM format
                outerWriter.Write((byte)0x30); // SEQUENCE
                char[] base64;

                using (MemoryStream innerStream = new MemoryStream())
                {
                    BinaryWriter innerWriter = new BinaryWriter(innerStream);
                    innerWriter.Write((byte)0x30); // SEQUENCE
                    // 13 = OID tag and length (2) + 9 OID bytes + NULL tag and length (2).
                    EncodeLength(innerWriter, 13);
                    innerWriter.Write((byte)0x06); // OBJECT_IDENTIFIER
                    var rsaEncryptionOid = new byte[] { 0x2a, 0x86, 0x48, 0x86, 0xf7, 0x0d, 0x01, 0x01, 0x01 };
                    EncodeLength(innerWriter, rsaEncryptionOid.Length);
                    innerWriter.Write(rsaEncryptionOid);
                    innerWriter.Write((byte)0x05); // NULL
                    EncodeLength(innerWriter, 0);


                    innerWriter.Write((byte)0x03); // BIT STRING
                    using (MemoryStream bitStringStream = new MemoryStream())
                    {
                        BinaryWriter bitStringWriter = new BinaryWriter(bitStringStream);
                        bitStringWriter.Write((byte)0x00); // # of unused bits
                        bitStringWriter.Write((byte)0x30); // SEQUENCE
                        using (MemoryStream paramsStream = new MemoryStream())
                        {
                            BinaryWriter paramsWriter = new BinaryWriter(paramsStream);
                            EncodeIntegerBigEndian(paramsWriter, parameters.Modulus); // Modulus
                            EncodeIntegerBigEndian(paramsWriter, parameters.Exponent); // Exponent

                            var paramsLength = (int)paramsStream.Length;
                            EncodeLength(bitStringWriter, paramsLength);
                            // GetBuffer returns the whole backing array, which can be longer than
                            // the data, so only the written length is copied.
                            bitStringWriter.Write(paramsStream.GetBuffer(), 0, paramsLength);
                        }

                        var bitStringLength = (int)bitStringStream.Length;
                        EncodeLength(innerWriter, bitStringLength);
                        innerWriter.Write(bitStringStream.GetBuffer(), 0, bitStringLength);
                    }

                    // Add lengths and elements
                    var length = (int)innerStream.Length;
                    EncodeLength(outerWriter, length);
                    outerWriter.Write(innerStream.GetBuffer(), 0, length);
                }

                // Same rule here: use stream.Length, not the buffer size.
                base64 = Convert.ToBase64String(stream.GetBuffer(), 0, (int)stream.Length).ToCharArray();
                if (useSectionDecorator)
                    result.AppendLine("-----BEGIN PUBLIC KEY-----");

                // Output as Base64 in chunks of 64 characters
                for (var i = 0; i < base64.Length; i += 64)
                {
                    if (useSectionDecorator && i > 0)
                        result.AppendLine();
                    result.Append(base64, i, Math.Min(64, base64.Length - i));
                }

                if (useSectionDecorator)
                {
                    // Ends the last base64 line; the footer itself gets no trailing line break.
                    result.AppendLine("");
                    result.Append("-----END PUBLIC KEY-----");
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Writes a DER INTEGER from big-endian unsigned bytes. Leading zero bytes are dropped, and
        /// an all-zero or empty value becomes a single 0x00.
        /// </summary>
        static void EncodeIntegerBigEndian(BinaryWriter stream, byte[] value, bool forceUnsigned = true)
        {
            stream.Write((byte)0x02); // INTEGER
            var firstValueByteIndex = 0;

            for (var i = 0; i < value.Length; i++)
            {
                if (value[i] == 0x00)
                {
                    ++firstValueByteIndex; // skip leading zero bytes
                }
                else
                {
                    break;
                }
            }

            if (value.Length - firstValueByteIndex == 0)
            {
                // All bytes are zero; encode a single zero byte.
                EncodeLength(stream, 1);
                stream.Write((byte)0x00);
                return;
            }

            // A first byte above 0x7f would read as negative, so a 0x00 is prepended. Example: 128
            // bytes starting with 0xC3 give length 129, written as 0x81 0x81.
            if (forceUnsigned && value[firstValueByteIndex] > 0x7f)
            {
                // Add a leading zero to force positive number
                EncodeLength(stream, value.Length - firstValueByteIndex + 1);
                stream.Write((byte)0x00);
            }
            else
            {
                EncodeLength(stream, value.Length - firstValueByteIndex);
            }

            for (var i = firstValueByteIndex; i < value.Length; i++)
            {
                stream.Write(value[i]);
            }
        }

        /// <summary>
        /// DER length: below 128 it is one byte; otherwise 0x80 plus the count of length bytes,
        /// then those bytes big-endian. Example: 300 is written as 0x82 0x01 0x2C.
        /// </summary>
        static void EncodeLength(BinaryWriter stream, int length)
        {
            Guard.Argument.IsTrue(length >= 0, nameof(length), "Length must be non-negative");

            if (length < 128)
            {
                // Short form
                stream.Write((byte)length);
            }
            else
            {
                // Long form
                var temp = length;
                var bytesRequired = 0;

                while (temp > 0)
                {
                    temp >>= 8;
                    bytesRequired++;
                }

                stream.Write((byte)(bytesRequired | 0x80));

                for (var i = bytesRequired - 1; i >= 0; i--)
                {
                    stream.Write((byte)((length >> (8 * i)) & 0xff));
                }
            }
        }
    }
}
