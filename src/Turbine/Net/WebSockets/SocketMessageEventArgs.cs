/*
 * Describes a received frame: its kind, its raw bytes, and a string form that is built on first
 * read of UTF8Data and then cached in _data.
 */
using System;
using System.Text;

namespace Turbine.Net.WebSockets
{
    public class SocketMessageEventArgs : EventArgs
    {
        // -------------------------------------------------------------------
        public enum MessageDataType
        {
            Invalid = 0,
            Text = 1,
            Binary = 2,
            Ping = 3
        }

        // -------------------------------------------------------------------
        public MessageDataType MessageType
        {
            get;
            internal set;
        }

        public byte[] RawData
        {
            get;
            internal set;
        }

        public string UTF8Data
        {
            get
            {
                if (_data == null)
                {
                    // Text payloads are decoded as UTF-8; every other type, including Invalid,
                    // becomes BitConverter's dash-separated hex, so bytes 0x01 0xAB read as
                    // "01-AB". A null RawData makes either call throw.
                    _data = (MessageType == MessageDataType.Text) ? Encoding.UTF8.GetString(RawData) : BitConverter.ToString(RawData);
                }

                return _data;
            }
        }

        // -------------------------------------------------------------------
        public override string ToString()
        {
            // Reading UTF8Data here builds and caches the string form if it has not been read yet.
            return String.Format("SocketMessageEventArgs [type: {0}][data: {1}]", MessageType, UTF8Data);
        }

        // -------------------------------------------------------------------
        private string _data;
    }
}
