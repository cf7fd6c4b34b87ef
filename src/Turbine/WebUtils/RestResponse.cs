/*
 * Wraps a web response as a status code, plus the deserialized body in the generic form.
 */
using System.Net;
using Turbine.Net;

namespace Turbine.WebUtils
{
   internal class RestResponse
      : IRestResponse
   {
      public HttpStatusCode StatusCode { get; }

      internal RestResponse(IWebResponse webResponse)
      {
         var httpWebResponse = webResponse as IHttpWebResponse;

         // A response that is not an IHttpWebResponse has no status, so it reports BadRequest.
         StatusCode = httpWebResponse?.StatusCode ?? HttpStatusCode.BadRequest;
      }
   }

   internal class RestResponse<_ResponseType> : RestResponse, IRestResponse<_ResponseType>
   {
      public _ResponseType Data { get; private set; }

      public RestResponse(IWebResponse webResponse, _ResponseType responseData)
         : base(webResponse)
      {
         Data = responseData;
      }
   }
}
