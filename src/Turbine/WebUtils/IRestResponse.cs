using System.Net;


namespace Turbine.WebUtils
{
    /// <summary>
    /// Untyped response for requests whose body is not needed; only the status is exposed.
    /// </summary>
    public interface IRestResponse
    {
        /// <summary>
        /// Present on every response, including failures, so callers can check it before reading
        /// Data.
        /// </summary>
        HttpStatusCode StatusCode { get; }
    }

    /// <summary>
    /// A Response from a Restful service, wrapping the data response.  T is a data transfer object.
    /// </summary>
    /// <remarks>
    /// The data is wrapped so special RESTful error messages can be returned.  If the status code is successful,
    /// then the data will be populated.  Only successful status' return data.
    /// </remarks>
    public interface IRestResponse<_ResponseType> : IRestResponse
    {
        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>The data.</value>
        _ResponseType Data { get; }
    }
}
