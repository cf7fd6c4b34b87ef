/*
 * Classifies status codes by hundreds range, testing from 600 downward so the first threshold met
 * wins. For example, 503 fails the 600 test and matches the 500 test as ServerError. Values under
 * 100 or from 600 up are Unknown.
 */
using System.Net;

namespace Turbine.WebUtils
{
   public static class HttpStatusCodeExtensions
   {
      public static HttpStatusCodeClass GetClass(this HttpStatusCode statusCode)
      {
         if ((int) statusCode >= 600)
            return HttpStatusCodeClass.Unknown;
         if ((int) statusCode >= 500)
            return HttpStatusCodeClass.ServerError;
         if ((int) statusCode >= 400)
            return HttpStatusCodeClass.ClientError;
         if ((int) statusCode >= 300)
            return HttpStatusCodeClass.Redirection;
         if ((int) statusCode >= 200)
            return HttpStatusCodeClass.Success;
         return (int) statusCode >= 100
            ? HttpStatusCodeClass.Informational
            : HttpStatusCodeClass.Unknown;
      }

      public static bool IsServerError(this HttpStatusCode statusCode)
      {
         // RestClient relies on this to decide which failures are retried.
         return statusCode.GetClass() == HttpStatusCodeClass.ServerError;
      }

      public static bool IsClientError(this HttpStatusCode statusCode)
      {
         return statusCode.GetClass() == HttpStatusCodeClass.ClientError;
      }
   }
}
