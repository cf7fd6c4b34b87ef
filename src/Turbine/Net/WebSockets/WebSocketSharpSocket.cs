/*
 * Wraps a websocket-sharp WebSocket behind IWebSocket, turning its open, close, error and message
 * events into Turbine event args for subscribers. The constructor applies origin, wait time and
 * logging from WebSocketOptions and, for a positive PingFrequency, builds a repeating ping timer
 * that Connect starts only after reaching Open and every Close overload stops. Deferred variants
 * run the blocking library calls on thread-pool threads and settle a Deferred promise from there.
 * Disposal stops the timer, detaches the handlers and disposes the inner socket, leaving
 * _wssWebSocket null.
 */
using System;
using System.IO;
using System.Timers;

using Turbine.Logging;
using Turbine.Threading.Deferrable;

namespace Turbine.Net.WebSockets
{
    internal class WebSocketSharpSocket : DisposableObject, IWebSocket
    {
        public event EventHandler OnOpen;
        public event EventHandler<SocketCloseEventArgs> OnClose;
        public event EventHandler<SocketErrorEventArgs> OnError;
        public event EventHandler<SocketMessageEventArgs> OnMessage;
        public event EventHandler<SocketMessageEventArgs> OnPing
        {
            // A null handler is ignored so it cannot switch EmitOnPing on with nobody to receive
            // pings.
            add
            {
                if ( value == null )
                {
                    return;
                }

                // EmitOnPing is switched on only when the first handler arrives, so the library
                // reports ping frames only while someone listens.
                if ( _onPing == null )
                {
                    _wssWebSocket.EmitOnPing = true;
                }

                _onPing += value;
            }

            remove
            {
                // Removing a handler that was never added leaves _onPing unchanged.
                _onPing -= value;

                // The last handler gone turns ping reporting back off; WSSOnMessage then receives
                // no ping frames.
                if ( _onPing == null )
                {
                    _wssWebSocket.EmitOnPing = false;
                }
            }
        }

        // -------------------------------------------------------------------
        public bool CanSend
        {
            get
            {
                // Only Open counts; connecting, closing and closed states all give false, which is
                // also how the ping timer decides to stop.
                return _wssWebSocket.ReadyState == WebSocketSharp.WebSocketState.Open;
            }
        }

        public Uri Uri
        {
            get
            {
                return _wssWebSocket.Url;
            }
        }

        protected ILogger Log
        {
            get;
            private set;
        }

        // -------------------------------------------------------------------
        public WebSocketSharpSocket(uint id, Uri address, ILogger log, WebSocketOptions options)
        {
            Log = log;

            _id = id;
            // The library takes the address as a string, so AbsoluteUri is passed; Uri later reads
            // it back from the library's Url.
            _wssWebSocket = new WebSocketSharp.WebSocket( address.AbsoluteUri );
            _wssWebSocket.Origin = options.OriginHeader;
            _wssWebSocket.WaitTime = options.Timeout;
            // These four subscriptions are undone in OnDisposed so the inner socket holds no
            // reference back to this wrapper.
            _wssWebSocket.OnOpen += WSSOnOpen;
            _wssWebSocket.OnClose += WSSOnClose;
            _wssWebSocket.OnError += WSSOnError;
            _wssWebSocket.OnMessage += WSSOnMessage;

            _wssWebSocket.Log.Level = WebSocketSharpLogShim.ToWSSLogLevel(options.LogLevel);

            // The lambda reads Log when each entry arrives, forwarding through the shim; with Off
            // the output is a no-op so nothing is written at all.
            if ( options.LogLevel != LogLevel.Off )
            {
                _wssWebSocket.Log.Output = (logData, logFile) => WebSocketSharpLogShim.Log(Log, logData, logFile);
            }
            else
            {
                _wssWebSocket.Log.Output = (logData, logFile) => { };
            }

            // A zero or negative interval leaves _pingTimer null, which is why every timer use
            // below goes through ?.; with the 30 s default the interval is 30000 ms and AutoReset
            // makes it fire every period once started.
            if ( options.PingFrequency > TimeSpan.Zero )
            {
                _pingTimer = new Timer( options.PingFrequency.TotalMilliseconds );
                _pingTimer.AutoReset = true;
                _pingTimer.Elapsed += OutgoingPingEvent;
            }
        }

        protected override void OnDisposed()
        {
            // The null check makes a repeated call leave the already released inner socket alone.
            base.OnDisposed();

            if ( _wssWebSocket != null )
            {
                // The timer is stopped and released before the socket, so no ping tick should find
                // the socket already gone.
                _pingTimer?.Stop();
                _pingTimer?.SafeDispose();
                _pingTimer = null;

                _wssWebSocket.OnOpen -= WSSOnOpen;
                _wssWebSocket.OnClose -= WSSOnClose;
                _wssWebSocket.OnError -= WSSOnError;
                _wssWebSocket.OnMessage -= WSSOnMessage;

                _wssWebSocket.SafeDispose();
                _wssWebSocket = null;
            }
        }

        private void WSSOnOpen( Object sender, EventArgs args )
        {
            Log.Debug("[{0}]({1}): Open", _id, Uri);
            OnOpen?.Invoke( this, args );
        }

        private void WSSOnClose( Object sender, WebSocketSharp.CloseEventArgs args )
        {
            Log.Debug("[{0}]({1}): Close ({2}, \"{3}\")", _id, Uri, args.Code, args.Reason);

            // A new args object is built because its setters are internal; code, reason and the
            // clean flag are copied over unchanged.
            OnClose?.Invoke( this, new SocketCloseEventArgs()
            {
                Code     = args.Code,
                Reason   = args.Reason,
                WasClean = args.WasClean
            } );
        }

        private void WSSOnError( Object sender, WebSocketSharp.ErrorEventArgs args )
        {
            Log.Debug("[{0}]({1}): Error ({2}, \"{3}\")", _id, Uri, args.Exception, args.Message);

            OnError?.Invoke( this, new SocketErrorEventArgs()
            {
                Exception = args.Exception,
                Message = args.Message
            } );
        }

        private void WSSOnMessage( Object sender, WebSocketSharp.MessageEventArgs args )
        {
            Log.Debug("[{0}]({1}): Message ({2})", _id, Uri, args.Data);

            // Pings go only to OnPing subscribers, and only arrive at all while EmitOnPing is on;
            // every other frame goes to OnMessage.
            if ( !args.IsPing )
            {
                OnMessage?.Invoke( this, CreateSocketMessageEventArgs( args ) );
            }
            else
            {
                _onPing?.Invoke( this, CreateSocketMessageEventArgs( args ) );
            }
        }

        private SocketMessageEventArgs CreateSocketMessageEventArgs( WebSocketSharp.MessageEventArgs args )
        {
            SocketMessageEventArgs ae = new SocketMessageEventArgs();

            // Checked in the order binary, text, ping; a frame matching none keeps the default
            // Invalid type, and RawData is the library's array, passed by reference.
            if ( args.IsBinary )
                ae.MessageType = SocketMessageEventArgs.MessageDataType.Binary;
            else if( args.IsText )
                ae.MessageType = SocketMessageEventArgs.MessageDataType.Text;
            else if ( args.IsPing )
                ae.MessageType = SocketMessageEventArgs.MessageDataType.Ping;

            ae.RawData = args.RawData;

            return ae;
        }

        /// <summary>
        /// Runs on a timer thread each interval. If the socket is no longer Open the timer is
        /// stopped and nothing is closed; if Ping returns false the socket is closed with code
        /// 1006, and that Close also stops the timer.
        /// </summary>
        private void OutgoingPingEvent( Object sender, ElapsedEventArgs args )
        {
            Log.Debug("[{0}]({1}): Sending ping", _id, Uri);

            if ( !CanSend )
            {
                Log.Debug("[{0}]({1}): invalid state for ping, bailing",_id, Uri);
                _pingTimer?.Stop();
            }
            else if ( !_wssWebSocket.Ping() )
            {
                Log.Debug("[{0}]({1}): ping sent but not acknowledged",_id, Uri);
                Close( StatusCode.Reserved_Abnormal, "No response from server" );
            }
        }

        /// <summary>
        /// Runs the action on a thread-pool thread (delegate BeginInvoke is not supported on .NET Core).
        /// Any exception becomes a WebSocketException on the promise.
        /// </summary>
        private IPromise ExecDeferred(Action action)
        {
            // The action may run before or after the promise reaches the caller, and the promise
            // settles on the thread-pool thread.
            Deferred deferred = new Deferred();
            System.Threading.ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    action();
                    deferred.Succeed();
                }
                catch (Exception ex)
                {
                    // Every exception, whatever its type, reaches the promise as a
                    // WebSocketException with the original as its inner exception.
                    deferred.Fail(new WebSocketException(ex.Message, ex));
                }
            });
            return deferred.Promise;
        }
        // -------------------------------------------------------------------
        public void Connect()
        {
            Log.Debug("[{0}]({1}): Connecting", _id, Uri);

            // Blocks until the library finishes its handshake attempt or gives up.
            _wssWebSocket.Connect();

            // Any state other than Open becomes an exception, so a failed connect is never silent;
            // through ConnectDeferred it arrives wrapped in a WebSocketException.
            if ( _wssWebSocket.ReadyState != WebSocketSharp.WebSocketState.Open )
            {
                throw new Exception( "Connect failed" );
            }

            // The timer starts only after a successful open, so pings are never sent on an
            // unopened socket.
            _pingTimer?.Start();
        }

        public IPromise ConnectDeferred()
        {
            return ExecDeferred(Connect);
        }

        // -------------------------------------------------------------------
        public void Close()
        {
            Log.Debug("[{0}]({1}): Closing",_id, Uri);

            // Each Close overload stops the timer after closing, so no ping tick follows a
            // requested close.
            _wssWebSocket.Close();
            _pingTimer?.Stop();
        }

        public void Close( StatusCode code )
        {
            Log.Debug("[{0}]({1}): Closing ({2})",_id, Uri, code);

            // StatusCode values go through ToWSS; the ushort overloads pass the raw number
            // straight to the library.
            _wssWebSocket.Close(code.ToWSS());
            _pingTimer?.Stop();
        }

        public void Close( ushort code )
        {
            Log.Debug("[{0}]({1}): Closing ({2})",_id, Uri, code);

            _wssWebSocket.Close(code);
            _pingTimer?.Stop();
        }

        public void Close(StatusCode code, string reason)
        {
            Log.Debug("[{0}]({1}): Closing ({2}, \"{3}\")",_id, Uri, code, reason);

            _wssWebSocket.Close(code.ToWSS(), reason);
            _pingTimer?.Stop();
        }

        public void Close(ushort code, string reason)
        {
            Log.Debug("[{0}]({1}): Closing ({2}, \"{3}\")",_id, Uri, code, reason);

            _wssWebSocket.Close(code, reason);
            _pingTimer?.Stop();
        }
        public IPromise CloseDeferred()
        {
            // Each CloseDeferred overload runs the matching Close on a thread-pool thread; the
            // lambdas capture code and reason at call time.
            return ExecDeferred(Close);
        }

        public IPromise CloseDeferred(StatusCode code)
        {
            return ExecDeferred(() => Close(code));
        }

        public IPromise CloseDeferred(ushort code)
        {
            return ExecDeferred(() => Close(code));
        }

        public IPromise CloseDeferred(StatusCode code, string reason)
        {
            return ExecDeferred(() => Close(code, reason));
        }

        public IPromise CloseDeferred(ushort code, string reason)
        {
            return ExecDeferred(() => Close(code, reason));
        }

        // -------------------------------------------------------------------
        public void SendBinary( byte[] data )
        {
            Guard.Argument.IsNotNull( data, "data" );

            // The bytes are decoded as UTF-8 only for the log line, and this decoding runs on
            // every call; non-text payloads show replacement characters.
            Log.Debug("[{0}]({1}): Sending {2} bytes: \"{3}\"",_id, Uri, 
                        data.Length, System.Text.Encoding.UTF8.GetString( data ));

            _wssWebSocket.Send( data );
        }

        public void SendText( string data )
        {
            Guard.Argument.IsNotNull( data, "data" );

            Log.Debug("[{0}]({1}): Sending {2} chars: \"{3}\"",_id, Uri, 
                        data.Length, data);

            _wssWebSocket.Send( data );
        }

        public IPromise SendTextDeferred(string data)
        {
            Guard.Argument.IsNotNull(data, "data");

            // The promise is settled later from SendAsync's callback on a thread-pool thread.
            Deferred deferred = new Deferred();

            Log.Debug("[{0}]({1}): Sending {2} chars: \"{3}\"",
                        _id, Uri, data.Length, data);

            SendAsync(() => _wssWebSocket.Send(data), completed =>
            {
                // Success here means the send returned and the socket was still Open, not that the
                // server received the text.
                if (completed)
                {
                    deferred.Succeed();
                }
                else
                {
                    deferred.Fail(new WebSocketException("Send failed"));
                }
            });

            return deferred.Promise;
        }
        public IPromise SendBinaryDeferred(byte[] data)
        {
            Guard.Argument.IsNotNull(data, "data");

            Deferred deferred = new Deferred();
            // Unlike SendBinary, the array itself is passed to the format here, not its decoded
            // text.
            Log.Debug("[{0}]({1}): Sending {2} bytes: \"{3}\"",
                        _id, Uri, data.Length, data);

            SendAsync(() => _wssWebSocket.Send(data), completed =>
            {
                if (completed)
                {
                    deferred.Succeed();
                }
                else
                {
                    deferred.Fail(new WebSocketException("Send failed"));
                }
            });

            return deferred.Promise;
        }

        public IPromise SendBinaryDeferred(Stream stream, long length)
        {
            Guard.Argument.IsNotNull(stream, "stream");
            // Together these checks require length between 1 and Int32.MaxValue - 1, which the
            // (int) cast below needs to keep its value.
            Guard.Argument.IsGreaterThanZero(length, "length");
            Guard.Argument.IsTrue(length < Int32.MaxValue, "length",
                                    "length parameter must be < int.MaxValue");

            Deferred deferred = new Deferred();
            Log.Debug("[{0}]({1}): Streaming {2} bytes",_id, Uri, length);


            // The stream is handed to the library's blocking send on a pool thread; the caller
            // must keep it open until the promise settles.
            SendAsync(() => _wssWebSocket.Send( stream, (int)length ), completed =>
            {
                if (completed)
                {
                    deferred.Succeed();
                }
                else
                {
                    deferred.Fail(new WebSocketException("Send failed"));
                }
            });

            return deferred.Promise;
        }

        /// <summary>
        /// Stands for the library's SendAsync, which uses delegate BeginInvoke (not supported on .NET Core): runs the
        /// blocking send on a thread-pool thread, then reports whether the socket is still open.
        /// </summary>
        private void SendAsync(Action send, Action<bool> completed)
        {
            // Reads _wssWebSocket when the work item runs, not when it is queued.
            System.Threading.ThreadPool.QueueUserWorkItem(state =>
            {
                bool sent;
                try
                {
                    send();
                    // A send counts as done only if it returned and the socket is still present
                    // and Open; disposal or a close in the meantime reports false.
                    sent = _wssWebSocket != null && _wssWebSocket.ReadyState == WebSocketSharp.WebSocketState.Open;
                }
                catch (Exception ex)
                {
                    Log.Debug("[{0}]({1}): Send failed: {2}", _id, Uri, ex.Message);
                    sent = false;
                }
                // Called once per queued send, outside the try, so an exception thrown by the
                // callback itself is not caught here.
                completed(sent);
            });
        }

        /// <summary>
        /// Backing delegate for OnPing; null means no listeners and EmitOnPing off.
        /// </summary>
        private EventHandler<SocketMessageEventArgs> _onPing;

        /// <summary>
        /// Assigned by the factory and used only in log prefixes.
        /// </summary>
        private uint _id;

        /// <summary>
        /// The wrapped library socket; set to null by OnDisposed.
        /// </summary>
        private WebSocketSharp.WebSocket _wssWebSocket;

        /// <summary>
        /// Null when pinging is disabled or after disposal.
        /// </summary>
        private Timer _pingTimer;
    }
}
