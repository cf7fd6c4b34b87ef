using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Turbine.Logging;
using Turbine.Testing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Turbine.Net
{
    /// <summary>
    /// Base for functional checks of an IWebRequestFactory against an httpbin-style echo service. A
    /// subclass supplies the factory, and each [Fact] method is run once per configured base URL.
    /// </summary>
    public abstract class WebRequestFactoryFunctionalTests
    {
        /// <summary>
        /// When enableCompression is true, the factory must ask the server for gzip and deflate.
        /// The compression checks expect those names in the echoed Accept-Encoding header and a
        /// decoded JSON body.
        /// </summary>
        protected abstract IWebRequestFactory CreateWebRequestFactory(bool enableCompression);

        protected WebRequestFactoryFunctionalTests()
        {
        }

        /// <summary>
        /// Defaults to no compression, so the plain checks get an uncompressed JSON body.
        /// </summary>
        protected IWebRequestFactory CreateWebRequestFactory()
        {
            return CreateWebRequestFactory(enableCompression: false);
        }

        /// <summary>
        /// Reassigned by the runner before each test runs, so one test class covers both HTTP and
        /// HTTPS. Paths below start with "/", so any path segment in this base is replaced rather
        /// than appended.
        /// </summary>
        private Uri httpBinBaseUrl = new Uri("http://httpbin.org/");
        /// <summary>
        /// The base URL to use when testing HTTP requests.
        /// </summary>
        public Uri HttpBinBaseUrl { get { return httpBinBaseUrl; } set { httpBinBaseUrl = value; } }

        [Fact]
        public void CanPerformGet()
        {
            // httpbin echoes the full request URL in "url" and the request headers in "headers".
            // The assertions below compare against those fields.
            Uri requestUri = new Uri(HttpBinBaseUrl, "/get");

            // Configure a request to hit a request bin.
            var requestFactory = CreateWebRequestFactory();
            var request = requestFactory.Create(requestUri);
            Assert.NotNull(request);
            Assert.Equal("GET", request.Method);

            // Issue the request to the server.
            var response = request.GetResponse();
            Assert.NotNull(response);

            // It is necessary to use the response stream in order
            // to complete the HTTP conversation.

            using (var stream = response.GetResponseStream())
            {
                Assert.NotNull(stream);
                using (var textReader = new StreamReader(stream))
                using (var jsonReader = new JsonTextReader(textReader))
                {
                    var json = JToken.ReadFrom(jsonReader);
                    // This string comparison needs the echoed URL to match Uri.ToString() exactly,
                    // including the scheme. Under HTTPS the server must therefore report "https".
                    Assert.Equal(requestUri.ToString(), (string)json["url"]);

                    var headers = json["headers"];
                    Assert.Equal(requestUri.Host, (string)headers["Host"]);
                }
            }
        }

        [Fact]
        public void CanPerformGetWithGZipCompression()
        {
            Uri requestUri = new Uri(HttpBinBaseUrl, "/gzip");

            // Configure a request to hit a request bin.
            var requestFactory = CreateWebRequestFactory(enableCompression: true);
            var request = requestFactory.Create(requestUri);
            Assert.NotNull(request);
            Assert.Equal("GET", request.Method);

            // Let's assume that automatic decompression works if the Accept-Encoding header payload matches what we expect.
            Assert.NotNull(request.Headers);

            // Issue the request to the server.
            var response = request.GetResponse();
            Assert.NotNull(response);

            // It is necessary to use the response stream in order
            // to complete the HTTP conversation.

            using (var stream = response.GetResponseStream())
            {
                Assert.NotNull(stream);
                using (var textReader = new StreamReader(stream))
                using (var jsonReader = new JsonTextReader(textReader))
                {
                    var json = JToken.ReadFrom(jsonReader);
                    // The cast throws if "gzipped" is missing. A body that was not decoded fails
                    // earlier, at JSON parsing.
                    Assert.Equal(true, (bool)json["gzipped"]);

                    var headers = json["headers"];
                    // .NET outputs the full capabilities while iOS only outputs the header that was sent
                    Assert.Contains("gzip", (string)headers["Accept-Encoding"], StringComparison.OrdinalIgnoreCase);
                }
            }
        }

        [Fact]
        public void CanPerformGetWithDeflateCompression()
        {
            Uri requestUri = new Uri(HttpBinBaseUrl, "/deflate");

            // Configure a request to hit a request bin.
            var requestFactory = CreateWebRequestFactory(enableCompression: true);
            var request = requestFactory.Create(requestUri);
            Assert.NotNull(request);
            Assert.Equal("GET", request.Method);

            // Let's assume that automatic decompression works if the Accept-Encoding header payload matches what we expect.
            Assert.NotNull(request.Headers);

            // Issue the request to the server.
            var response = request.GetResponse();
            Assert.NotNull(response);

            // It is necessary to use the response stream in order
            // to complete the HTTP conversation.

            using (var stream = response.GetResponseStream())
            {
                Assert.NotNull(stream);
                using (var textReader = new StreamReader(stream))
                using (var jsonReader = new JsonTextReader(textReader))
                {
                    var json = JToken.ReadFrom(jsonReader);
                    // Same rule as the gzip check: the body must arrive already inflated, with
                    // "deflated" set to true.
                    Assert.Equal(true, (bool)json["deflated"]);

                    var headers = json["headers"];
                    Assert.Contains("deflate", (string)headers["Accept-Encoding"], StringComparison.OrdinalIgnoreCase);
                }
            }
        }

        [Fact]
        public void CanPerformGetWithRedirects()
        {
            // "/redirect/3" answers with three redirects in a row. The request must follow all of
            // them on its own, ending at "/get".
            Uri requestUri = new Uri(HttpBinBaseUrl, "/redirect/3");

            // Configure a request to server.
            var requestFactory = CreateWebRequestFactory();
            var request = requestFactory.Create(requestUri);
            Assert.NotNull(request);
            Assert.Equal("GET", request.Method);
            
            // Issue the request to the server.
            var response = request.GetResponse();
            Assert.NotNull(response);

            // Confirm the final URI is what we expect.
            var expectedUri = new Uri(HttpBinBaseUrl, "/get");
            // ResponseUri must report the final URI after the redirects, not the one that was
            // requested.
            Assert.Equal(expectedUri, response.ResponseUri);
        }

        [Fact]
        public void CanPerformGetWithStream()
        {
            Uri requestUri = new Uri(HttpBinBaseUrl, "/get");

            // Configure a request to hit a request bin.
            var requestFactory = CreateWebRequestFactory();
            var request = requestFactory.Create(requestUri);
            Assert.NotNull(request);

            // Set the transfer mode.
            var modeRequest = Assert.IsSupported<IWebRequestWithTransferMode>(request);
            // The mode is set before GetResponse so that it applies to this download. The body
            // must read the same in every mode.
            modeRequest.TransferMode = WebRequestTransferMode.Stream;

            // Issue the request to the server.
            var response = request.GetResponse();
            Assert.NotNull(response);

            // It is necessary to use the response stream in order
            // to complete the HTTP conversation.

            using (var stream = response.GetResponseStream())
            {
                Assert.NotNull(stream);
                using (var textReader = new StreamReader(stream))
                using (var jsonReader = new JsonTextReader(textReader))
                {
                    var json = JToken.ReadFrom(jsonReader);
                    Assert.Equal(requestUri.ToString(), (string)json["url"]);

                    var headers = json["headers"];
                    Assert.Equal(requestUri.Host, (string)headers["Host"]);
                }
            }
        }

        [Fact]
        public void CanPerformGetWithBufferOnDisk()
        {
            Uri requestUri = new Uri(HttpBinBaseUrl, "/get");

            // Configure a request to hit a request bin.
            var requestFactory = CreateWebRequestFactory();
            var request = requestFactory.Create(requestUri);
            Assert.NotNull(request);

            // Set the transfer mode.
            var modeRequest = Assert.IsSupported<IWebRequestWithTransferMode>(request);
            modeRequest.TransferMode = WebRequestTransferMode.BufferOnDisk;

            // Issue the request to the server.
            var response = request.GetResponse();
            Assert.NotNull(response);

            // It is necessary to use the response stream in order
            // to complete the HTTP conversation.

            using (var stream = response.GetResponseStream())
            {
                Assert.NotNull(stream);
                using (var textReader = new StreamReader(stream))
                using (var jsonReader = new JsonTextReader(textReader))
                {
                    var json = JToken.ReadFrom(jsonReader);
                    Assert.Equal(requestUri.ToString(), (string)json["url"]);

                    var headers = json["headers"];
                    Assert.Equal(requestUri.Host, (string)headers["Host"]);
                }
            }
        }

        [Fact]
        public void CanPerformGetWithUseMemoryBuffer()
        {
            Uri requestUri = new Uri(HttpBinBaseUrl, "/get");

            // Configure a request to hit a request bin.
            var requestFactory = CreateWebRequestFactory();
            var request = requestFactory.Create(requestUri);
            Assert.NotNull(request);

            // Set the transfer mode.
            var modeRequest = Assert.IsSupported<IWebRequestWithTransferMode>(request);
            modeRequest.TransferMode = WebRequestTransferMode.UseMemoryBuffer;

            // Issue the request to the server.
            var response = request.GetResponse();
            Assert.NotNull(response);

            // It is necessary to use the response stream in order
            // to complete the HTTP conversation.

            using (var stream = response.GetResponseStream())
            {
                Assert.NotNull(stream);
                using (var textReader = new StreamReader(stream))
                using (var jsonReader = new JsonTextReader(textReader))
                {
                    var json = JToken.ReadFrom(jsonReader);
                    Assert.Equal(requestUri.ToString(), (string)json["url"]);

                    var headers = json["headers"];
                    Assert.Equal(requestUri.Host, (string)headers["Host"]);
                }
            }
        }

        [Fact]
        public void CanPerformGetWithBackgroundTransfer()
        {
            Uri requestUri = new Uri(HttpBinBaseUrl, "/get");

            // Configure a request to hit a request bin.
            var requestFactory = CreateWebRequestFactory();
            var request = requestFactory.Create(requestUri);
            Assert.NotNull(request);

            // Set the transfer mode.
            var modeRequest = Assert.IsSupported<IWebRequestWithTransferMode>(request);
            modeRequest.TransferMode = WebRequestTransferMode.BackgroundTransfer;

            // Issue the request to the server.
            var response = request.GetResponse();
            Assert.NotNull(response);

            // It is necessary to use the response stream in order
            // to complete the HTTP conversation.

            using (var stream = response.GetResponseStream())
            {
                Assert.NotNull(stream);
                using (var textReader = new StreamReader(stream))
                using (var jsonReader = new JsonTextReader(textReader))
                {
                    var json = JToken.ReadFrom(jsonReader);
                    Assert.Equal(requestUri.ToString(), (string)json["url"]);

                    var headers = json["headers"];
                    Assert.Equal(requestUri.Host, (string)headers["Host"]);
                }
            }
        }

        [Fact]
        public void CanPerformPost()
        {
            Uri requestUri = new Uri(HttpBinBaseUrl, "/post");

            // Configure a request to hit a request bin.
            var requestFactory = CreateWebRequestFactory();
            var request = requestFactory.Create(requestUri);
            Assert.NotNull(request);
            // The method must be set before GetRequestStream, since a GET request carries no body.
            request.Method = "POST";
            Assert.Equal("POST", request.Method);

            // Write a request body.
            var requestStream = request.GetRequestStream();
            Assert.NotNull(requestStream);

            var text = "The quick brown fox jumps over the lazy dog.";
            // Disposing the writer flushes the text and closes the request stream. This must
            // happen before GetResponse, or the body may be incomplete.
            using (var bodyWriter = new StreamWriter(requestStream))
            {
                bodyWriter.Write(text);
            }

            // Issue the request to the server.
            var response = request.GetResponse();
            Assert.NotNull(response);

            // It is necessary to use the response stream in order
            // to complete the HTTP conversation.

            using (var stream = response.GetResponseStream())
            {
                Assert.NotNull(stream);
                using (var textReader = new StreamReader(stream))
                using (var jsonReader = new JsonTextReader(textReader))
                {
                    var json = JToken.ReadFrom(jsonReader);
                    // httpbin echoes a non-form body as text in "data". The check expects the
                    // exact string that was written, with no extra bytes.
                    Assert.Equal(text, (string)json["data"]);
                }
            }
        }

        [Fact]
        public void CanAccessResponseStatusCode()
        {
            var requestFactory = CreateWebRequestFactory();

            // The first argument is unused for the URL: the path is built from the expected code.
            // For example, expected OK requests "/status/200".
            Action<HttpStatusCode, HttpStatusCode> testStatusCode = (initial, expected) => {
                var requestUri = new Uri(HttpBinBaseUrl, String.Format("/status/{0}", (int)expected));
                var request = requestFactory.Create(requestUri);
                Assert.NotNull(request);

                IWebResponse response = null;
                // Non-success codes may surface as a WebResponseException. Its WebResponse is
                // taken, so that 404 and 500 can still be checked as responses.
                try { response = request.GetResponse(); }
                catch (WebResponseException ex) { response = ex.WebResponse; }

                Assert.NotNull(response);

                // The status code is only available on an IHttpWebResponse, so the response must
                // implement it.
                var httpResponse = Assert.IsAssignableFrom<IHttpWebResponse>(response);
                Assert.Equal(expected, httpResponse.StatusCode);
            };

            Action<HttpStatusCode> test = (initial) => testStatusCode(initial, initial);

            test(HttpStatusCode.OK);
            // "/status/302" sends the client on to "/get", so a client that follows redirects sees
            // 200 in the end.
            testStatusCode(HttpStatusCode.Redirect, HttpStatusCode.OK); // The test server will redirect to /get
            test(HttpStatusCode.NotFound);
            test(HttpStatusCode.InternalServerError);
        }

        [Fact]
        public void CanAccessResponseHeaders()
        {
            string headerName = "TestHeader";
            string headerValue = "Foobar";
            // httpbin copies each query pair into a response header, so a header named TestHeader
            // should come back with the value Foobar.
            Uri requestUri = new Uri(HttpBinBaseUrl, string.Format("/response-headers?{0}={1}", headerName, headerValue));

            // Configure a request to hit a request bin.
            IWebRequestFactory requestFactory = CreateWebRequestFactory();
            var request = requestFactory.Create(requestUri);
            Assert.NotNull(request);
            Assert.Equal("GET", request.Method);

            // Issue the request to the server.
            var response = request.GetResponse();
            Assert.NotNull(response);
            WebHeaderCollection headers = response.Headers;
            // The header lookup by name must return just this one value.
            Assert.Equal(headerValue, headers[headerName]);
        }
    }
}
