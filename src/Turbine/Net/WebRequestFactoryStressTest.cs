/*
 * Unity UI component that stress-tests a web request factory against an in-process HTTP server.
 * The start button launches a DataStreamWebServer on port 45678 and as many request chains as the
 * concurrency slider sets. Each chain issues a GET for requestSize bytes, checks the headers and
 * body length, and then starts its next GET from its Always callback. Stopping clears IsRunning,
 * and each chain ends after its current request. The last chain to end queues work that restores
 * the UI and disposes the factory and server. Counters are changed with Interlocked, and UI
 * changes from request callbacks are queued through UnityTaskScheduler.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Turbine;
using Turbine.IO;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Turbine.Unity;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Version = System.Version;

namespace Turbine.Net
{
	public class WebRequestFactoryStressTest : MonoBehaviour
	{
		public Button startButton;
		public Button stopButton;
		public UnityEngine.UI.Text requestCountLabel;
		public Slider requestSizeSlider;
		public UnityEngine.UI.Text requestSizeLabel;
		public Slider concurrencySlider;
		public UnityEngine.UI.Text concurrencyLabel;
		public UnityEngine.UI.Text activeRequestChainsLabel;

		/// <summary>
		/// Counts GETs started since the last StartStressTest.
		/// </summary>
		private int requestCount = 0;
		/// <summary>
		/// Counts chains that have not yet ended. It reaches zero only after Stop or an error.
		/// </summary>
		private int activeRequestChains = 0;
		private DateTime startTime;

		public Turbine.Logging.ILogger Logger { get; private set; }

		public bool IsRunning { get; private set; }

		private DataStreamWebServer WebServer { get; set; }

		private IUnityTaskScheduler UnityTaskScheduler { get; set; }

		public void Start()
		{
			LogManager.Current = LogManager<ConsoleLogger>.Instance;

			Logger = LogManager.GetLogger<WebRequestFactoryStressTest>();

			MonoBehaviourHost.Initialize();

			// Used by IncrementRequestCount and the request callbacks to run UI changes through
			// QueueTask.
			UnityTaskScheduler = new UnityTaskScheduler();

			startButton.interactable = true;
			stopButton.interactable = false;

			requestSizeSlider.interactable = true;

			UpdateRequestSizeLabel();
			UpdateConcurrencyLabel();
			UpdateActiveRequestChainsLabel();
		}

		public void StartStressTest()
		{
			// Prevents a second set of chains and a second server while one run is active.
			if (IsRunning)
				return;

			startButton.interactable = false;
			stopButton.interactable = true;

			requestSizeSlider.interactable = false;

			requestCount = 0;
			startTime = DateTime.Now;

			// The server starts listening and serving as soon as it is constructed.
			WebServer = new DataStreamWebServer(45678);

			var webRequestFactory = CreateWebRequestFactory();

			// Falls back to 1024 when no slider is assigned.
			var requestSize = requestSizeSlider != null ? (int)requestSizeSlider.value : 1024;

			var url = string.Format("http://localhost:{0}/{1}", WebServer.Port, requestSize);

			IsRunning = true;

			var concurrency = (int)concurrencySlider.value;

			UpdateActiveRequestChainsLabel();

			for (var i = 0; i < concurrency; i++)
			{
				// Incremented before each chain's first request, so the label shows the full count
				// when it is updated below.
				Interlocked.Increment(ref activeRequestChains);

				PerformGet(webRequestFactory, url, requestSize);
			}

			UpdateActiveRequestChainsLabel();
		}

		protected IWebRequestFactory CreateWebRequestFactory()
		{
			var options = new WebRequestFactoryOptions
			{
				SupportedCompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate,
			};

			return new WebRequestFactory(options);
		}

		/// <summary>
		/// Only clears the flag. Chains stop after their in-flight requests, and the last one
		/// re-enables the start button.
		/// </summary>
		public void StopStressTest()
		{
			IsRunning = false;

			stopButton.interactable = false;
		}

		public void UpdateRequestSizeLabel()
		{
			if (requestSizeSlider != null && requestSizeLabel != null)
			{
				var requestSize = (int)requestSizeSlider.value;

				requestSizeLabel.text = string.Format("{0} byte{1}", requestSize, StringUtils.Pluralize(requestSize));
			}
		}

		public void UpdateConcurrencyLabel()
		{
			if (concurrencySlider != null && concurrencyLabel != null)
			{
				var concurrency = (int)concurrencySlider.value;

				concurrencyLabel.text = concurrency.ToString();
			}
		}

		public void UpdateActiveRequestChainsLabel()
		{
			if (activeRequestChainsLabel != null)
			{
				activeRequestChainsLabel.text = activeRequestChains.ToString();
			}
		}

		private void IncrementRequestCount()
		{
			var count = Interlocked.Increment(ref requestCount);

			// Every 100th request logs elapsed time, request count, and current and peak working
			// set.
			if (count % 100 == 0)
			{
				var process = Process.GetCurrentProcess();
				var elapsedTime = DateTime.Now - startTime;

				Logger.Info(
					"Time: {0} | Requests: {1,9:n} | Working set: {2,12:n} | Peak working set: {3,12:n}",
					FormatTimeSpan(elapsedTime), requestCount, process.WorkingSet64, process.PeakWorkingSet64
				);
			}

			if (requestCountLabel != null)
			{
				UnityTaskScheduler.QueueTask(
					() => { requestCountLabel.text = requestCount.ToString(); }
				);
			}
		}

		private static string FormatTimeSpan(TimeSpan timespan)
		{
			// Hours excludes whole days. For example, 1 h 2 min 3.004 s gives "01:02:03.004".
			return string.Format("{0:00}:{1:00}:{2:00}.{3:000}",
				timespan.Hours, timespan.Minutes, timespan.Seconds, timespan.Milliseconds);
		}

		/// <summary>
		/// Each chain is a sequence of callbacks rather than a thread. The next GET is issued from
		/// this request's Always callback while IsRunning holds.
		/// </summary>
		private void PerformGet(IWebRequestFactory webRequestFactory, string url, int requestSize)
		{
			IncrementRequestCount();

			var request = webRequestFactory.Create(url);

			// Held outside the lambdas so Always can dispose the response whichever later step
			// fails. It is still null if getting the response itself failed.
			IWebResponse disposableResponse = null;

			request.GetResponseDeferred()
					.ThenWaitFor(response => {

										WebHeaderCollection headers = response.Headers;

										// int.Parse throws if the header is missing or not a
										// number.
										var contentLength = int.Parse(headers["Content-Length"]);

										if (contentLength != requestSize)
											throw new Exception(string.Format("Content-Length was not \"{0}\".", requestSize));

										var contentType = headers["Content-Type"];

										if (contentType != "text/plain")
											throw new Exception("Content-Type was \"text/plain\".");

										var x = headers.GetType();
										var uri = response.ResponseUri;

										var y = uri.GetType();

										var httpResponse = response as IHttpWebResponse;

										if (httpResponse != null)
										{
											var statusCode = httpResponse.StatusCode;

											var z = statusCode.GetType();
										}

										// Stored before the stream is requested, so the response
										// is disposed in Always whatever happens next.
										disposableResponse = response;

										return disposableResponse.GetResponseStreamDeferred();
									})
					.Then(stream => {

							using (var destination = new MemoryStream())
							{
								stream.StreamTo(destination);

								// The MemoryStream starts empty at position 0, so Position after
								// the copy equals the number of bytes received.
								if (destination.Position != requestSize)
									throw new Exception(string.Format("Did not read {0} bytes.", requestSize));
							}
						  })
					.Always(exc => {

										disposableResponse.SafeDispose();

										if (exc != null)
										{
											// A failure in any chain clears the shared flag, so
											// every other chain also ends after its current
											// request.
											IsRunning = false;

											Logger.Error("Error occured during web request: {0}", exc);
										}

										if (IsRunning)
										{
											PerformGet(webRequestFactory, url, requestSize);
										}
										else
										{
											Interlocked.Decrement(ref activeRequestChains);

											UnityTaskScheduler.QueueTask(UpdateActiveRequestChainsLabel);

											// Zero means this was the last chain, so the UI reset
											// and disposal are queued only once.
											if (activeRequestChains == 0)
											{
												UnityTaskScheduler.QueueTask(
													() => {
															startButton.interactable = true;
															stopButton.interactable = false;
															requestSizeSlider.interactable = true;

															(webRequestFactory as IDisposable).SafeDispose();

															WebServer.SafeDispose();
															WebServer = null;
														  }
												);
											}
										}
									});
		}

		/// <summary>
		/// Minimal HTTP server. A background thread accepts connections and hands each one to the
		/// thread pool. A handler reads the first request line, takes the byte count from the path,
		/// and replies with text/plain headers and that many bytes, repeating the Data string.
		/// </summary>
		public class DataStreamWebServer : DisposableObject
		{
			private TcpListener listener;
			private Thread thread;
			/// <summary>
			/// Only "GET /&lt;digits&gt; HTTP/x.y" matches. For any other line, contentLength stays
			/// 0 and an empty body is sent.
			/// </summary>
			private Regex requestParser = new Regex("^GET /(\\d+) HTTP/\\d\\.\\d$");
			/// <summary>
			/// 26 lowercase letters, a space, 26 uppercase letters, a space, 10 digits and a space:
			/// 65 ASCII bytes.
			/// </summary>
			private const string Data = "abcdefghijklmnopqrstuvwxyz ABCDEFGHIJKLMNOPQRSTUVWXYZ 0123456789 ";
			private const int DataLength = 65;
			private bool running;
			private byte[] dataBytes;

			public DataStreamWebServer(int port)
			{
				Port = port;

				dataBytes = Encoding.ASCII.GetBytes(Data);

				listener = new TcpListener(System.Net.IPAddress.Any, Port);
				// At most 10 pending connections are queued before accept.
				listener.Start(10);

				thread = new Thread(Serve);
				thread.Start();

				UnityEngine.Debug.Log(string.Format("DataStreamWebServer started on port {0}.", port));
			}

			public int Port { get; private set; }

			private void Serve()
			{
				try
				{
					// If the server was already disposed before the thread started, the loop never
					// runs.
					running = !IsDisposed;

					while (running)
					{
						try
						{
							// Blocks until a client connects. After OnDisposed stops the listener,
							// this throws, the error is logged, and the loop exits because running
							// was cleared first.
							var tcpClient = listener.AcceptTcpClient();

							ThreadPool.QueueUserWorkItem(OnTcpClient, tcpClient);
						}
						catch (Exception exc)
						{
							Debug.LogError(string.Format("DataStreamWebServer accept error: {0}", exc));
						}
					}
				}
				catch (Exception exc)
				{
					Debug.LogError(string.Format("DataStreamWebServer error: {0}", exc));
				}
			}

			private void OnTcpClient(object state)
			{
				var client = (TcpClient)state;

				try
				{
					var stream = client.GetStream();

					var contentLength = 0;

					// The request line is read through DetachedStream, and the response is written
					// to the same network stream after these readers are disposed.
					using (var reader = new DetachedStream(stream))
					{
						using (var streamReader = new StreamReader(reader))
						{
							var request = streamReader.ReadLine();
							if (request != null)
							{
								var requestMatch = requestParser.Match(request);
								if (requestMatch.Success)
								{
									contentLength = int.Parse(requestMatch.Groups[1].Value);
								}
							}
						}
					}

					var headers = "HTTP/1.1 200 Ok" + Environment.NewLine +
						          "Content-Type: text/plain" + Environment.NewLine +
						          "Content-Length: " + contentLength.ToString() + Environment.NewLine +
						          Environment.NewLine;

					var headerBytes = Encoding.ASCII.GetBytes(headers);

					stream.Write(headerBytes, 0, headerBytes.Length);

					var offset = 0;

					while (offset < contentLength)
					{
						// The body cycles through dataBytes. For 150 bytes it writes 65, 65, then
						// 20.
						var length = Math.Min(contentLength - offset, dataBytes.Length);

						stream.Write(dataBytes, 0, length);

						offset += length;
					}

					stream.Close();
				}
				catch (Exception exc)
				{
					UnityEngine.Debug.LogError(string.Format("DataStreamWebServer client error: {0}", exc));
				}
			}

			protected override void OnDisposed()
			{
				// Cleared before stopping the listener so the accept error that follows ends the
				// Serve loop instead of being retried.
				running = false;

				listener.Stop();
				listener = null;

				base.OnDisposed();
			}
		}
	}
}
