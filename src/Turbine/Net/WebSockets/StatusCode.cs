namespace Turbine.Net.WebSockets
{
    /// <summary>
    /// Marks out code ranges: 1000-2999 protocol, 3000-3999 registered, 4000-4999 for applications;
    /// codes below 1000 are unused.
    /// </summary>
    public enum StatusCodeRanges : ushort
    {
        Unused_Start    = 0000,
        Unused_End      = 0999,
        Reserved_Start  = 1000,
        Reserved_End    = 2999,
        Registered_Start= 3000,
        Registered_End  = 3999,
        User_Start      = 4000,
        User_End        = 4999,
    }

    /// <see href="http://tools.ietf.org/html/rfc6455#section-7.4.1">RFC 6455 7.4.1. Defined Status Codes</see>
    public enum StatusCode : ushort
    {
        /// <summary>
        /// This is normal, planned close.
        /// </summary>
        Normal            = 1000,

        /// <summary>
        /// The endpoint has been shutdown, and is going away (page navigation)
        /// </summary>
        GoingAway         = 1001,

        /// <summary>
        /// The libary is closing, due to a protocol error
        /// </summary>
        ProtocolError     = 1002,

        /// <summary>
        /// The endpoint cannot handle this type of data (eg: A WS endpoint sent a
        /// Binary frame, and this endpoint doesn't handle Binary frames.)
        /// </summary>
        UnsupportedData   = 1003,

        /// <summary>
        /// Not used.
        /// </summary>
        Reserved_Undefined   = 1004,

        /// <summary>
        /// Reserved.
        /// </summary>
        Reserved_NoStatus     = 1005,

        /// <summary>
        /// Reserved.  Indicates that a connection was closed abnormally (that is,
        /// with no close frame being sent) when a status code is expected.
        /// </summary>
        Reserved_Abnormal     = 1006,

        /// <summary>
        /// Endpoint is terminating the connection because it has received data within
        /// a message that was not consistent with the type of the message (such as
        /// non-UTF-8 data within a text message)
        /// 
        /// See <see cref="http://tools.ietf.org/html/rfc6455#section-5.6">Section 5.6 of RFC 6455</see>
        /// </summary>
        InvalidData       = 1007,

        /// <summary>
        /// Endpoint is terminating teh connection because it has received a message
        /// that violates its policy (This is a randomm code if others are not relevant)
        /// </summary>
        PolicyViolation   = 1008,

        /// <summary>
        /// Endpoint is terminating the connection because it has received a message
        /// that is too big to process
        /// </summary>
        MessageTooBig     = 1009,

        /// <summary>
        /// Client is terminating the connection because it expected server to negotiate
        /// one or more Extension, but server didn't return them in response message
        /// of WS handshake
        /// 
        /// Note: This status code is not used by the server, beacuse it can fail the
        /// WS handshake instead
        /// </summary>
        MandatoryExtension    = 1010,


        /// <summary>
        /// Server is terminating the connection because it encountered an unexpected
        /// condition that prevented it from fulfilling the request.
        /// </summary>
        ServerError           = 1011,


        /// <summary>
        /// Reserved.
        /// 
        /// Indicates the connection was closed due to a failure to perform a TLS handshake
        /// (for example, the server from cerificate could not be verified).
        /// </summary>
        Reserved_TLSHandshakeFailure   = 1015
    }
}
