using System;
using System.IO;

using Turbine.Threading.Deferrable;

namespace Turbine.Net.WebSockets
{
    /// <summary>
    /// Represents a connection to a websocket server
    /// </summary>
    public interface IWebSocket : IDisposable
    {
        /// <summary>
        /// Occurs when there is a response for an Open request
        /// </summary>
        event EventHandler OnOpen;

        /// <summary>
        /// Occurs when there is a response for a Close request
        /// </summary>
        event EventHandler<SocketCloseEventArgs> OnClose;

        /// <summary>
        /// Occurs when there is a protocol or network error
        /// </summary>
        event EventHandler<SocketErrorEventArgs> OnError;

        /// <summary>
        /// Occurs when there is a response for a Send request
        /// </summary>
        event EventHandler<SocketMessageEventArgs> OnMessage;

        /// <summary>
        /// Raised for incoming pings only; subscribing enables ping delivery from the library.
        /// </summary>
        event EventHandler<SocketMessageEventArgs> OnPing;

        /// <summary>
        /// The address the socket was created with.
        /// </summary>
        Uri Uri { get; }

        /// <summary>
        /// Indicates whether it is available to access the server.
        /// </summary>
        bool CanSend { get; }

        /// <summary>
        /// Attempts to open the connection
        /// </summary>
        void Connect();

        /// <summary>
        /// Attempts to open the connection. Async
        /// </summary>
        IPromise ConnectDeferred();

        /// <summary>
        /// Closes the connection.
        /// </summary>
        void Close();

        /// <summary>
        /// Closes the connection. (With code)
        /// </summary>
        /// <param name="code"></param>
        void Close(ushort code);

        /// <summary>
        /// Closes the connection. (With code)
        /// </summary>
        /// <param name="code"></param>
        void Close(StatusCode code);

        /// <summary>
        /// Closes the connection. (With code and reason)
        /// </summary>
        /// <param name="code"></param>
        /// <param name="reason"></param>
        void Close(ushort code, string reason);

        /// <summary>
        /// Closes the connection. (With code and reason)
        /// </summary>
        /// <param name="code"></param>
        /// <param name="reason"></param>
        void Close(StatusCode code, string reason);

        /// <summary>
        /// Closes the connection. Async
        /// </summary>
        IPromise CloseDeferred();

        /// <summary>
        /// Closes the connection. (With code) Async
        /// </summary>
        /// <param name="code"></param>
        IPromise CloseDeferred(ushort code);

        /// <summary>
        /// Closes the connection. (With code) Async
        /// </summary>
        /// <param name="code"></param>
        IPromise CloseDeferred(StatusCode code);

        /// <summary>
        /// Closes the connection. (With code and reason) Async
        /// </summary>
        /// <param name="code"></param>
        /// <param name="reason"></param>
        IPromise CloseDeferred(ushort code, string reason);

        /// <summary>
        /// Closes the connection. (With code and reason) Async
        /// </summary>
        /// <param name="code"></param>
        /// <param name="reason"></param>
        IPromise CloseDeferred(StatusCode code, string reason);

        /// <summary>
        /// Sends a message to the server.
        /// </summary>
        /// <param name="data"></param>
        void SendText(string data);

        /// <summary>
        /// Sends a message to the server.
        /// </summary>
        /// <param name="data"></param>
        void SendBinary(byte[] data);

        /// <summary>
        /// Send's a message asynchronously
        /// </summary>
        /// <param name="data"></param>
        IPromise SendTextDeferred(string data);

        /// <summary>
        /// Send's a message asynchronously
        /// </summary>
        /// <param name="data"></param>
        IPromise SendBinaryDeferred(byte[] data);

        /// <summary>
        /// Send's a message asynchronously
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="length"></param>
        IPromise SendBinaryDeferred(Stream stream, long length);
    }
}
