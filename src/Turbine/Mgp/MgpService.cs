/*
 * Abstract base for clients of remote services, holding the options, logger, web request factory,
 * service locator and a shared JSON serializer. Subclasses build request paths with BuildEndpoint,
 * wrap their request factories with BuildRequest to get retry, timeout and throttle behaviour from
 * the options, and turn failed HTTP responses into MgpServiceError with GetMgpServiceError.
 * ShouldRetry is the retry condition passed to the promise builder, so overriding it changes which
 * failures are retried. ConvertQueryValueToString decides how each query value is written.
 */
namespace Turbine.Mgp
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;
    using Turbine.ComponentModel;
    using Turbine.Json;
    using Turbine.Logging;
    using Turbine.Net;
    using Turbine.Threading.Deferrable;

    public abstract class MgpService : DisposableNotificationObject
    {
        public MgpService(
            MgpServiceOptions options,
            ILogManager logManager,
            IWebRequestFactory webRequestFactory,
            IMgpServiceLocator serviceLocator)
        {
            Guard.Argument.IsNotNull(options, "options");
            Guard.Argument.IsNotNull(logManager, "logManager");
            Guard.Argument.IsNotNull(webRequestFactory, "webRequestFactory");
            Guard.Argument.IsNotNull(serviceLocator, "serviceLocator");

            this.Options = options;
            // GetType returns the concrete subclass, so log entries are named after the derived
            // service rather than this base.
            this.Logger = logManager.GetLogger(this.GetType());
            this.WebRequestFactory = webRequestFactory;
            this.ServiceLocator = serviceLocator;

            // Dates are written as UTC ISO strings and null properties are left out of serialized
            // JSON. GetMgpServiceError also uses this serializer to read error bodies.
            this.JsonSerializer = new JsonSerializer();
            this.JsonSerializer.DateTimeZoneHandling = Newtonsoft.Json.DateTimeZoneHandling.Utc;
            this.JsonSerializer.DateFormatHandling = Newtonsoft.Json.DateFormatHandling.IsoDateFormat;
            this.JsonSerializer.NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore;
        }

        /********************************************************************/

        public MgpServiceOptions Options { get; }

        protected JsonSerializer JsonSerializer { get; }

        public IMgpServiceLocator ServiceLocator { get; }

        protected ILogger Logger { get; }

        protected IWebRequestFactory WebRequestFactory { get; }

        /********************************************************************/

        protected virtual IPromise<IWebResponse> BuildRequest(Func<IPromise<IWebResponse>> responseFactory)
        {
            Guard.Argument.IsNotNull(responseFactory, "responseFactory");

            bool enableRetry = (this.Options.RetryAttempts > 0);
            bool enableTimeout = this.Options.RetryTimeout != null;

            // With RetryAttempts zero or negative and no RetryTimeout, the factory is called once
            // and its promise is returned unwrapped.
            if (!enableRetry && !enableTimeout)
            {
                return responseFactory();
            }

            var promiseBuilder = new RetriablePromiseBuilder<IWebResponse>(responseFactory)
                .WithCondition(this.ShouldRetry);

            if (enableRetry)
            {
                promiseBuilder.WithRetries(this.Options.RetryAttempts);
            }

            if (enableTimeout)
            {
                promiseBuilder.WithTimeout(this.Options.RetryTimeout.Value);
            }

            // A throttle factory takes precedence over RetryDelay. When both are set, RetryDelay
            // is ignored.
            if (this.Options.RetryThrottleFactory != null)
            {
                promiseBuilder.WithThrottlePromiseFactory(this.Options.RetryThrottleFactory);
            }
            else if (this.Options.RetryDelay != null)
            {
                // The delay is truncated to whole milliseconds, for example 1.5 s gives 1500.
                // Thread.Sleep blocks the thread that runs the throttle.
                int sleepDuration = (int)this.Options.RetryDelay.Value.TotalMilliseconds;

                promiseBuilder.WithThrottle(() => Thread.Sleep(sleepDuration));
            }

            return promiseBuilder.Build();
        }
        /// <summary>
        /// Only an HttpWebResponseException with status 503 is retried. Any other status code and
        /// any other exception type stop the retries.
        /// </summary>
        protected virtual bool ShouldRetry(int attempt, Exception exception)
        {
            const HttpStatusCode ServiceUnavailableErrorCode = HttpStatusCode.ServiceUnavailable;
            var responseException = exception as HttpWebResponseException;

            if (responseException != null)
            {
                if (responseException.StatusCode == ServiceUnavailableErrorCode)
                {
                    // The logged number is attempt + 1, so an attempt passed as 0 is logged as 1.
                    this.Logger.Debug("Got 503 (Service Unavailable). Attempt {0}, will retry.", attempt + 1);

                    return true;
                }
            }

            return false;
        }

        /********************************************************************/

        protected string BuildEndpoint(string path, IDictionary<string, object> parameters = null)
        {
            // For example, path "scores" with parameters {limit: 10, name: null, order: "desc"}
            // yields "scores?limit=10&order=desc". Parameters appear in the dictionary's
            // enumeration order.
            var sb = new StringBuilder();

            sb.Append(WebUtility.UrlEncode(path, UrlEncodeOptions.AllowPathCharacters));

            if (parameters != null)
            {
                bool firstParameter = true;

                // Parameters whose value is null are dropped. When all of them are null, no "?" is
                // appended.
                foreach (KeyValuePair<string, object> parameter in parameters.Where(p => p.Value != null))
                {
                    if (firstParameter)
                    {
                        sb.Append("?");
                    }
                    else
                    {
                        sb.Append('&');
                    }

                    sb.Append(WebUtility.UrlEncode(parameter.Key, UrlEncodeOptions.None));
                    sb.Append('=');

                    // Keys and values are each URL-encoded after conversion, so separators inside
                    // a value such as "&" or "=" cannot split the query.
                    string valueString = this.ConvertQueryValueToString(parameter.Value);

                    sb.Append(WebUtility.UrlEncode(valueString, UrlEncodeOptions.None));

                    firstParameter = false;
                }
            }

            return sb.ToString();
        }
        protected virtual string ConvertQueryValueToString(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // The string check must come before the IEnumerable check, because a string is a
            // sequence of chars and would otherwise be written as a bracketed list.
            if (value is string)
            {
                return (string)value;
            }

            if (value is DateTime)
            {
                DateTime dt = (DateTime)value;

                // A Kind of Local or Unspecified is converted with ToUniversalTime, which treats
                // Unspecified as local time.
                if (dt.Kind != DateTimeKind.Utc)
                {
                    dt = dt.ToUniversalTime();
                }

                return dt.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'");
            }

            // JObject is also IEnumerable, so it is tested first and written as its JSON text
            // rather than as a list of its properties.
            if (value is JObject)
            {
                return value.ToString();
            }

            if (value is IEnumerable)
            {
                // For example, new[] { 1, 2, 3 } gives "[1,2,3]" and an empty sequence gives "[]".
                // OfType skips null elements.
                return $"[{string.Join(",", (value as IEnumerable).OfType<object>().Select(o => o.ToString()).ToArray())}]";
            }

            return value.ToString();
        }

        /********************************************************************/

        protected IPromise<MgpServiceError> GetMgpServiceError(Exception exception)
        {
            var httpWebResponseException = exception as HttpWebResponseException;

            // Failures that are not HTTP responses resolve to the shared Empty instance without
            // any I/O.
            if (httpWebResponseException == null)
            {
                return Promise<MgpServiceError>.FromValue(MgpServiceError.Empty);
            }

            // The error body is read from the response stream. A null deserialization result
            // becomes Empty, and any failure while reading or parsing falls back to an error built
            // from the exception's status code and message.
            return Deferred
                .StartWaitFor<System.IO.Stream>(() => httpWebResponseException.WebResponse.GetResponseStreamDeferred())
                .Then(responseStream => this.JsonSerializer.Deserialize<MgpServiceError>(responseStream) ?? MgpServiceError.Empty)
                .Catch(exc => MgpServiceError.FromHttpException(httpWebResponseException));
        }
    }
}
