/*
 * MemoryStream that records where its data starts in the backing array, so text decoding and
 * sub-windows can address that array directly.
 */
using System.IO;
using System.Text;

namespace GameShared
{
    public class SmartBuffer : MemoryStream
    {
        int m_start;

        /// <summary>
        /// Wraps a slice without copying; the stream is read-only but exposes its array through
        /// GetBuffer.
        /// </summary>
        public SmartBuffer(byte[] i_backing, int i_start, int i_len) : base(i_backing, i_start, i_len, false, true)
        {
            m_start = i_start;
        }

        public SmartBuffer(int i_initialSize) : base(i_initialSize)
        {
            m_start = 0;
        }

        public int BufferOffset
        {
            get
            {
                return m_start;
            }
        }

        public string AsText
        {
            get
            {
                return Encoding.UTF8.GetString(GetBuffer(), m_start, (int)Length);
            }
        }

        /// <summary>
        /// Offsets are relative to this buffer, so a buffer starting at 10 gives MakeWindow(4, 6) a
        /// window starting at 14.
        /// </summary>
        public SmartBuffer MakeWindow(int i_offset, int i_length)
        {
            return new SmartBuffer(GetBuffer(), m_start + i_offset, i_length);
        }
    }
}
