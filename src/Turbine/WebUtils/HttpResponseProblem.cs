/*
 * Models an HTTP error payload and the exception that carries it. HttpProblem maps a fixed set of
 * JSON fields. FromStream deserializes one from an error response body and, on failure, falls back
 * to a problem built from the response exception's status and message. HttpProblemException pairs
 * the problem with the request URI, takes Detail as its message, and prints both in ToString.
 */
using System;
using System.IO;
using System.Net;
using Turbine.Json;
using Turbine.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Turbine.WebUtils
{
   /// <summary>
   /// OptIn: only the members marked with JsonProperty are read or written, under the names given.
   /// </summary>
   [JsonObject(MemberSerialization.OptIn)]
   public class HttpProblem
   {
      [JsonProperty("problemType")]
      public string ProblemType { get; private set; }

      [JsonProperty("title")]
      public string Title { get; private set; }
      
      [JsonProperty("detail")]
      public string Detail { get; private set; }
      
      [JsonProperty("errorCode")]
      public string ErrorCode { get; private set; }

      [JsonProperty("httpStatus")]
      public HttpStatusCode StatusCode { get; private set; }

      [JsonProperty("method")]
      public string Method { get; private set; }
      
      [JsonProperty("innerError")]
      public string InnerError { get; private set; }

      private HttpProblem() { }

      public HttpProblem(
         HttpStatusCode statusCode,
         string errorCode,
         string title = null,
         string detail = null,
         string method = null,
         string documentation = null,
         string innerError = null)
      {
         // The documentation argument is stored as ProblemType and serialized under problemType.
         ProblemType = documentation;
         Title = title;
         Detail = detail;
         ErrorCode = errorCode;
         StatusCode = statusCode;
         Method = method;
         InnerError = innerError;
      }
      
      /// <summary>
      /// Shared placeholder with every string null and StatusCode 0. HttpProblemException uses it
      /// as its default problem.
      /// </summary>
      public static readonly HttpProblem Empty = new HttpProblem();

      public static HttpProblem FromStream(
         Stream responseStream,
         JsonSerializer jsonSerializer,
         HttpWebResponseException responseException)
      {
         HttpProblem deserializedProblem = null;

         // Try to deserialize the expected HttpProblem type from the response
         try
         {
            deserializedProblem = jsonSerializer.Deserialize<HttpProblem>(responseStream);
            // A JSON null body deserializes to null. Throwing sends that case to the same fallback
            // as malformed JSON.
            if (deserializedProblem == null)
               throw new JsonSerializationException();
         }
         
         // Failing that, make an inconclusive HttpProblem from the HttpWebResponseException
         catch
         {
            // The bare catch takes any exception from deserializing. The fallback uses
            // ERROR_UNKNOWN and puts the response exception's message in Title.
            deserializedProblem = new HttpProblem(responseException.StatusCode, "ERROR_UNKNOWN", responseException.Message,
               null, null, null, null);
         }

         return deserializedProblem;
      }

      public override string ToString()
      {
         // Indented JSON of the opted-in fields, so it reads well when embedded in
         // HttpProblemException.ToString.
         return JsonConvert.SerializeObject(this, new JsonSerializerSettings
         {
            Formatting = Formatting.Indented
         });
      }
   }

   public class HttpProblemException : Exception
   {
      public Uri RequestUri { get; private set; }
      
      /// <summary>
      /// Defaults to Empty, so HttpProblem is non-null even through the constructors that take no
      /// problem.
      /// </summary>
      public HttpProblem HttpProblem { get; private set; } = HttpProblem.Empty;

      private HttpProblemException() { }

      HttpProblemException(Uri requestUri, string message, Exception innerException)
         : base(message, innerException)
      {
         RequestUri = requestUri;
      }

      /// <summary>
      /// problem must be non-null, because its Detail is read for the base exception message.
      /// </summary>
      public HttpProblemException(Uri requestUri, HttpProblem problem, HttpWebResponseException responseException)
         : base(problem.Detail, responseException)
      {
         RequestUri = requestUri;
         HttpProblem = problem;
      }

      public override string ToString()
      {
         return $"HttpProblemException from [{RequestUri}] for\n{HttpProblem}\n{base.ToString()}";
      }
   }
}
