/*
 * Error payload read from a service's JSON response body. Only the properties marked with
 * JsonProperty take part in serialization, under the JSON names shown. These differ from some C#
 * names: "title" maps to Name, "detail" to Details and "problemType" to Documentation.
 */
namespace Turbine.Mgp
{
    using Newtonsoft.Json;
    using System.Net;
    using Turbine.Net;

    [JsonObject(MemberSerialization.OptIn)]
    public class MgpServiceError
    {
        /// <summary>
        /// Empty is one shared instance with public setters, so any change made to it is seen by
        /// every holder.
        /// </summary>
        public static readonly MgpServiceError Empty = new MgpServiceError();

        private MgpServiceError()
        {
        }

        /********************************************************************/

        [JsonProperty("title")]
        public string Name { get; set; }

        [JsonProperty("detail")]
        public string Details { get; set; }

        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }

        [JsonProperty("httpStatus")]
        public HttpStatusCode StatusCode { get; set; }

        [JsonProperty("method")]
        public string Method { get; set; }

        [JsonProperty("problemType")]
        public string Documentation { get; set; }

        /********************************************************************/

        public static MgpServiceError FromHttpException(HttpWebResponseException exception)
        {
            // Only StatusCode and Details are filled. The other properties stay null.
            return new MgpServiceError
            {
                StatusCode = exception.StatusCode,
                Details = exception.Message
            };
        }
    }
}
