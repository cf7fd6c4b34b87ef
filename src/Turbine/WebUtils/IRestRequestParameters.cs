using System;
using Turbine.Net;


namespace Turbine.WebUtils
{
    /// <summary>
    /// Data need to make a web request
    /// </summary>
    public interface IRestRequestParameters
    {
        /// <summary>
        /// The HTTP verb, as passed to MakeRequestParameters.
        /// </summary>
        string Method { get; }
        Uri Endpoint { get; }
        /// <summary>
        /// Gets the outgoing request to adjust before it is sent.
        /// </summary>
        Action<IWebRequest> Finalizer { get; }
        Object Data { get; }
        IRetryPolicy RetryPolicyOverride { get; }
    }
}
