using System;
using Turbine.Net;
using Turbine.Threading.Deferrable;


namespace Turbine.WebUtils
{
    /// <summary>
    /// A client of restful services.  The client uses a HTTP protocol to
    /// request data in a serialized format.  The data is then deserialized into
    /// DTO objects and returned within the IResponse object.
    /// </summary>
    public interface IRestClient
    {

        #region Service Methods

        /// <summary>
        /// Generates the request parameters.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="endpointPath">The endpoint path.</param>
        /// <param name="query">The query.</param>
        /// <param name="requestFinalizer">The request finalizer.</param>
        /// <param name="requestData">The request data.</param>
        /// <param name="retryPolicyOverride">The retry policy override.</param>
        IRestRequestParameters MakeRequestParameters(string method, string serviceName, string endpointPath, QueryParameterCollection query,
            Action<IWebRequest> requestFinalizer, Object requestData, IRetryPolicy retryPolicyOverride);

        /// <summary>
        /// Implements the request with deferred style, returning an object of no interest.
        /// </summary>
        IPromise<IRestResponse> ExecuteDeferred(IRestRequestParameters requestParameters);

        /// <summary>
        /// Implements the request with deferred styl.e returning a specific object of interest.
        /// </summary>
        IPromise<IRestResponse<_ResponseType>> ExecuteDeferred<_ResponseType>(IRestRequestParameters requestParameters);

        #endregion
    }
}
