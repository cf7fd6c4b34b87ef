/*
 * Measures how long it takes to download payloads of several sizes through two request factories,
 * reading with buffers of several sizes. An in-process TCP server answers "GET /N" with N bytes of
 * text. Start builds one buffer of each size, starts the server and queues a DownloadHttpBenchmark
 * per file size, buffer size and factory. It hands the list to Benchmark.Run and lays the
 * resulting times out in one table per factory. The table layout depends on the result list coming
 * back in the same order the benchmarks were added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Turbine;
using static Turbine.Guard;
using Turbine.IO;
using Turbine.Net;
using Turbine.Threading.Deferrable;
using Turbine.Unity;
using UnityEngine;

namespace Assets.TestData.User.TelroZa.Scripts
{
    public class BenchmarkWebRequests : MonoBehaviour
    {
        /// <summary>
        /// Read-buffer sizes from 1 KB to 16 MB, doubling each step. Start allocates one array of
        /// each size, and these values form the table's columns.
        /// </summary>
        private static int[] BufferSizes = new int[] { 1*1024, 2*1024, 4*1024, 8*1024, 16*1024, 32*1024, 64*1024, 128*1024, 256*1024, 512*1024, 1024*1024, 2*1024*1024, 4*1024*1024, 8*1024*1024, 16*1024*1024};
        /// <summary>
        /// Payload sizes from 16 KB to 4 MB, doubling each step; these form the table's rows.
        /// </summary>
        private static int[] FileSizes = new int[] { 16*1024, 32*1024, 64*1024, 128*1024, 256*1024, 512*1024, 1024*1024, 2*1024*1024, 4*1024*1024 };

        private const int Iterations = 5;

        /// <summary>
        /// A minimal HTTP responder on a dedicated thread. It handles one connection at a time on
        /// that thread, reads only the request line and streams back the requested number of bytes.
        /// </summary>
        public class DataStreamWebServer : DisposableObject
        {
            private TcpListener listener;
            private Thread thread;
            /// <summary>
            /// Only a line such as "GET /4096 HTTP/1.1" matches, and group 1 captures "4096".
            /// </summary>
            private Regex requestParser = new Regex(@"^GET /(\d+) HTTP/\d\.\d$");
            private const string Data = "abcdefghijklmnopqrstuvwxyz ABCDEFGHIJKLMNOPQRSTUVWXYZ 0123456789 ";
            /// <summary>
            /// Length of Data: 26 lowercase, 26 uppercase and 10 digits, plus three spaces.
            /// </summary>
            private const int DataLength = 65;

            public DataStreamWebServer(int port)
            {
                this.Port = port;
    			this.dataBytes = Encoding.ASCII.GetBytes(Data);
            	this.listener = new TcpListener(IPAddress.Any, Port);
            	// The argument is the pending-connection backlog. The listener is started before
            	// the thread so that Serve can accept at once.
            	this.listener.Start(10);

                 thread = new Thread(Serve);
                 thread.Start();
                Debug.Log(string.Format("DataStreamWebServer started on port {0}.", port));
            }

            public int Port { get; private set; }

            private bool running;
            private byte[] dataBytes;

        	/// <summary>
        	/// Accept loop. An accept failure is logged and the loop goes on, so only clearing
        	/// running ends it.
        	/// </summary>
        	private void Serve()
        	{
        		try
        		{
                    running = !this.IsDisposed;
        			while (running)
        			{
						try
						{
        					TcpClient client = listener.AcceptTcpClient();
        					OnTcpClient(client);
        				}
						catch (Exception exc)
						{
							Debug.LogError(string.Format("DataStreamWebServer accept error: {0}", exc));
						}
        			}
        		}
        		catch(Exception exc)
        		{
					Debug.LogError(string.Format("DataStreamWebServer error: {0}", exc));
        		}
        	}

        	/// <summary>
        	/// Replies to one connection. A line that does not match, or an empty request, leaves
        	/// targetSize at 0, which yields a 200 header with an empty body. A number too large
        	/// for int makes int.Parse throw, and that is logged.
        	/// </summary>
        	private void OnTcpClient(TcpClient client)
        	{
                try
                {
                    NetworkStream stream = client.GetStream();
                    
                    int targetSize = 0;
                    // The reader is disposed once the request line is read, but the response is
                    // still written to the same NetworkStream, so that stream must stay usable
                    // through the wrapper's disposal. Any request lines after the first are
                    // ignored.
                    using (DetachedStream readerStream = new DetachedStream(stream))
                    using (StreamReader reader = new StreamReader(readerStream))
                    {
                        string str = reader.ReadLine();
                        if (str != null)
                        {
                            Match match = requestParser.Match(str);
                            if (match.Success)
                            {
                                targetSize = int.Parse(match.Groups[1].Value);
                            }
                        }
                    }

                    // There is no Content-Length, so the client learns the body is complete only
                    // when the server closes the stream.
                    string resultText = "HTTP/1.1 200 Ok" + Environment.NewLine + Environment.NewLine;
                    byte[] resultBytes = Encoding.ASCII.GetBytes(resultText);
                    stream.Write(resultBytes, 0, resultBytes.Length);

                    // Emit the data in small chunks to avoid blocking the server thread with large
                    // send requests
                    int sentBytes = 0;
                    // With targetSize 16384 and 65-byte chunks, there are 252 full writes (16380
                    // bytes) and one final 4-byte write.
                    while (sentBytes < targetSize)
                    {
                        int chunkBytes = Math.Min(targetSize - sentBytes, dataBytes.Length);
                        stream.Write(dataBytes, 0, chunkBytes);
                        sentBytes += chunkBytes;
                    }

                    // Closing marks the end of the body for the reader.
                    stream.Close();
				}
				catch (Exception exc)
				{
					Debug.LogError(string.Format("DataStreamWebServer client error: {0}", exc));
				}
            }

            /// <summary>
            /// running is cleared before Stop. Stop makes the blocked accept throw, the inner catch
            /// logs it, and the loop then sees false and exits.
            /// </summary>
            protected override void OnDisposed()
            {
                running = false;
                listener.Stop();
    			listener = null;
                base.OnDisposed();
            }
        }

        /// <summary>
        /// Base class for the downloads that use IWebRequestFactory. It keeps a function that
        /// builds a factory from the buffer length. The factory is created in Setup rather than in
        /// the constructor, so each benchmark gets its own.
        /// </summary>
        public abstract class DownloadBenchmark : Benchmark
        {
            public DownloadBenchmark(Func<int, IWebRequestFactory> factory, int targetSize, byte[] buffer)
            {
                Argument.IsNotNull(factory, "factory");
                Argument.IsGreaterThanZero(targetSize, "targetSize");
                Argument.IsNotNull(buffer, "buffer");

                WebRequestFactoryFactory = factory;
                TargetSize = targetSize;
                Buffer = buffer;
            }

            private Func<int, IWebRequestFactory> WebRequestFactoryFactory { get; set; }

            protected IWebRequestFactory WebRequestFactory { get; set; }

            public int TargetSize { get; set; }

            public byte[] Buffer { get; set; }

			protected override void Setup()
			{
				// Passes the read buffer's length, which the factory builders in this class
				// receive as bufferSize.
				WebRequestFactory = WebRequestFactoryFactory(Buffer.Length);
			}
        }

        public class DownloadFileBenchmark : DownloadBenchmark
        {
            /// <summary>
            /// Folder under Unity's persistent data path that holds the generated source files.
            /// </summary>
            private string testPath = PathUtils.Combine(Application.persistentDataPath, "DownloadFileBenchmark");

            public DownloadFileBenchmark(Func<int, IWebRequestFactory> factory, int targetSize, byte[] buffer)
                : base(factory, targetSize, buffer)
            {
            }

            /// <summary>
            /// Writes a file of TargetSize bytes whose name encodes the size and the buffer length.
            /// OnRun builds the same name to find it.
            /// </summary>
            protected override void Setup()
            {
                base.Setup();

                DirectoryUtils.EnsureCleanDirectory(testPath);
                string fileName = PathUtils.Combine(testPath, string.Format("DownloadFile.{0}.{1}.bin", TargetSize, Buffer.Length));
                Benchmark.CreateFile(fileName, TargetSize);

                Debug.Log(string.Format("Download file of {0} bytes, buffer: {1} bytes", TargetSize, Buffer.Length));
			}

            protected override IPromise OnRun(int iteration)
            {
                return Deferred.StartWaitFor(() =>
                    {
                        string fileName = PathUtils.Combine(testPath, string.Format("DownloadFile.{0}.{1}.bin", TargetSize,
                                                                                    Buffer.Length));
                        string fileUrl = string.Format("file:///{0}", fileName.Replace("\\", "/"));

                        // Captured from the first callback so the Always handler can dispose the
                        // response whether reading succeeded or failed.
                        IWebResponse webResponse = null;
                        IPromise<Stream> responsePromise = WebRequestFactory.Create(fileUrl).GetResponseDeferred().ThenWaitFor(response =>
                        {
                            webResponse = response;
                            return response.GetResponseStreamDeferred();
                        });

                       return responsePromise.Then(stream =>
                            {
                                // Reading stops at the end of the stream; the data itself is
                                // discarded because only the time is measured.
                                while (stream.Read(Buffer, 0, Buffer.Length) > 0)
                                {
                                }
                            })
                            .Always(exc => 
                            {
                                // Runs on both success and failure. It is null if the request
                                // failed before a response arrived.
                                webResponse.SafeDispose();
                            });
                    });
			}
        }

        /// <summary>
        /// Downloads from the test server with System.Net.WebRequest directly, bypassing the
        /// factories. It runs the blocking call on a thread-pool thread and completes a Deferred
        /// from there. Start does not queue it.
        /// </summary>
        public class DownloadRawWebRequestHttpBenchmark : Benchmark
        {
            public DownloadRawWebRequestHttpBenchmark(DataStreamWebServer webServer, int targetSize, byte[] buffer)
            {
                this.WebServer = webServer;
                TargetSize = targetSize;
                Buffer = buffer;
            }

            private DataStreamWebServer WebServer { get; set; }

            public int TargetSize { get; set; }

            public int BufferSize { get; set; }

            public byte[] Buffer { get; set; }

			protected override void Setup()
			{
                Debug.Log(string.Format("Download raw web request http of {0} bytes, buffer: {1} bytes", TargetSize, Buffer.Length));
                // Turns off the "Expect: 100-continue" handshake for System.Net requests, which
                // affects every request in the process.
                ServicePointManager.Expect100Continue = false;
			}

			protected override IPromise OnRun(int iteration)
            {
                return Deferred.StartWaitFor(() =>
                {
                    Debug.Log(string.Format("Download iteration {0}", iteration));

                    string testUrl = string.Format("http://localhost:{0}/{1}", WebServer.Port, TargetSize);
                    Deferred deferred = new Deferred();

                    ThreadPool.QueueUserWorkItem(state => 
                        {
                            // Both the default proxy and this request's proxy are cleared so that
                            // no proxy lookup adds to the measured time.
                            WebRequest.DefaultWebProxy = null;   // Disable proxy as it can take a long time to obtain
                            WebRequest webRequest = WebRequest.Create(testUrl);
                            webRequest.Proxy = null;

                            // Do a request and download the stream contents
                            Action<WebResponse> asyncResponseCallback = response =>
                            {
                                try
                                {
                                    Stream stream = response.GetResponseStream();

                                    while (stream.Read(Buffer, 0, Buffer.Length) > 0)
                                    {
                                    }

                                    // Reached once Read returns 0, which happens when the server
                                    // closes the connection.
                                    deferred.Succeed();
                                }
                                catch (Exception exc)
                                {
                                    deferred.Fail(exc);
                                }
                            };

                            try
                            {
                                WebResponse webResponse = webRequest.GetResponse();
                                asyncResponseCallback(webResponse);
                            }
                            catch (Exception exc)
                            {
                                deferred.Fail(exc);
                            }
                        }); 

                    return deferred.Promise;
                });
			}
        }
        /// <summary>
        /// Benchmark that downloads TargetSize bytes from the local server with a factory built for
        /// the buffer length, reading the body into Buffer. The WebRequest and WWW variants both
        /// use this class.
        /// </summary>
        public class DownloadHttpBenchmark : DownloadBenchmark
        {
    		public DownloadHttpBenchmark(DataStreamWebServer webServer, Func<int, IWebRequestFactory> factory, int targetSize, byte[] buffer)
                : base(factory, targetSize, buffer)
            {
                Argument.IsNotNull(webServer, "webServer");

    			WebServer = webServer;
            }

            private DataStreamWebServer WebServer { get; set; }

            protected override void Setup()
            {
                base.Setup();

                Debug.Log(string.Format("Download using {2} for http request of {0} bytes, buffer: {1} bytes", TargetSize, Buffer.Length, WebRequestFactory.GetType().Name));
			}

            protected override IPromise OnRun(int iteration)
            {
                return Deferred.StartWaitFor(() => 
				{
					Debug.Log(string.Format("Download iteration {0}", iteration));

                    string testUrl = string.Format("http://localhost:{0}/{1}", WebServer.Port, TargetSize);
                    return WebRequestFactory.Create(testUrl).GetResponseStreamDeferred().Then(stream => 
                    {
                        while (stream.Read(Buffer, 0, Buffer.Length) > 0)
                        {
                        }
                    })
					.Catch(exc => 
					{
						Debug.Log(string.Format("Downloaded iteration {0} error: {1}", iteration, exc));
                    });
                });
			}
        }

    	/// <summary>
    	/// One array per buffer size, keyed by size. webBuffers are handed to WebRequestFactory to
    	/// buffer responses, and memoryBuffers are the arrays the benchmarks read into. Benchmarks
    	/// with the same buffer size share one array.
    	/// </summary>
    	private IDictionary<int, byte[]> webBuffers = new Dictionary<int, byte[]>();
    	private IDictionary<int, byte[]> memoryBuffers = new Dictionary<int, byte[]>();

    	private IWebRequestFactory CreateWebRequestFactory(int bufferSize)
    	{
            // The buffer function ignores contentLength and always returns the preallocated array
            // for bufferSize. That key must be present in webBuffers, which Start fills before any
            // benchmark runs.
            var webRequestFactoryOptions = new WebRequestFactoryOptions
            {
                BufferResponseStreams = true,
                GetBufferFunction = contentLength => webBuffers[bufferSize],
            };

    		return new WebRequestFactory(webRequestFactoryOptions);
    	}

    	private IWebRequestFactory CreateWWWRequestFactory(int bufferSize)
    	{
            var wwwRequestFactoryOptions = new WWWRequestFactoryOptions
            {
            };

    		return new WWWRequestFactory(wwwRequestFactoryOptions);
    	}

        /// <summary>
        /// Builds 9 file sizes × 15 buffer sizes × 2 factories = 270 benchmarks. Each pair is added
        /// WebRequest first, then WWW, and each benchmark is run Iterations times.
        /// </summary>
        private void Start()
        {
			MonoBehaviourHost.Initialize();

            Debug.Log("Generating benchmarks to run...");

    		// Both buffer maps must be filled before the benchmarks are built, because
    		// memoryBuffers is indexed below and webBuffers is read during Setup.
    		foreach (int bufferSize in BufferSizes)
    		{
    			webBuffers[bufferSize] = new byte[bufferSize];
				memoryBuffers[bufferSize] = new byte[bufferSize];
            }

    		List<Benchmark> benchmarks = new List<Benchmark>();
    		// Fixed local port, which the HTTP benchmarks read back through WebServer.Port to
    		// build their URLs.
    		DataStreamWebServer dataStreamWebServer = new DataStreamWebServer(59898);

            for (int fileIndex = 0; fileIndex < FileSizes.Length; ++fileIndex)
    		{
    			for (int bufferIndex = 0; bufferIndex < BufferSizes.Length; ++bufferIndex)
    			{
    				benchmarks.Add(new DownloadHttpBenchmark(dataStreamWebServer, CreateWebRequestFactory, FileSizes[fileIndex], memoryBuffers[BufferSizes[bufferIndex]]));
    				benchmarks.Add(new DownloadHttpBenchmark(dataStreamWebServer, CreateWWWRequestFactory, FileSizes[fileIndex], memoryBuffers[BufferSizes[bufferIndex]]));
    			}
    		}

    		Debug.Log("Running benchmarks...");
    		Benchmark.Run(benchmarks, iterations: Iterations).Then(results =>
    		{
    			// Entry order must match the order in which each inner loop above adds benchmarks,
    			// since results are read out in sequence.
    			var nameTimeSpans = new[] {
    					new { Name = "WebRequestFactory Http", Times = new TimeSpan[FileSizes.Length, BufferSizes.Length] },
    					new { Name = "WWWRequestFactory Http", Times = new TimeSpan[FileSizes.Length, BufferSizes.Length] },
    				};

    			int benchmarkIndex = 0;
    			for (int fileIndex = 0; fileIndex < FileSizes.Length; ++fileIndex)
    			{
    				for (int bufferIndex = 0; bufferIndex < BufferSizes.Length; ++bufferIndex)
    				{
    					foreach (var nameBenchmarkSpan in nameTimeSpans)
    					{
    						// Walks the results in the order they were added. For example, file
    						// index 0 and buffer index 1 take results[2] (WebRequest) and
    						// results[3] (WWW).
    						nameBenchmarkSpan.Times[fileIndex, bufferIndex] = results[benchmarkIndex++];
    					}
    				}
    			}

    			StringBuilder stringBuilder = new StringBuilder();

    			foreach (var nameBenchmarkSpan in nameTimeSpans)
    			{
    				stringBuilder.AppendFormat("Download {0} Performance\n", nameBenchmarkSpan.Name);
    				WriteResults(stringBuilder, nameBenchmarkSpan.Times);
    				stringBuilder.AppendLine();
                }

    			stringBuilder.AppendLine();

    			String output = stringBuilder.ToString();

    			Debug.Log(stringBuilder.ToString());

    			// Logged again line by line with a prefix, so each table row appears as its own
    			// log entry.
    			string[] lines = output.Split('\n');
    			foreach (string line in lines)
    			{
    				Debug.Log(">> " + line);
    			}
            }).Catch(exc =>
            {
                Debug.LogError("Error running benchmarks: " + exc);
			});
        }

        /// <summary>
        /// Prints one table with a column per buffer size and a row per file size. Each cell is "
        /// {0,7} |", which is 10 characters, so the 10-character header and separator pieces line
        /// up with it.
        /// </summary>
        private static void WriteResults(StringBuilder stringBuilder, TimeSpan[,] times)
        {
            // Blank corner cell above the file-size column.
            stringBuilder.Append("         |");
            for (int bufferIndex = 0; bufferIndex < BufferSizes.Length; ++bufferIndex)
            {
                stringBuilder.AppendFormat(" {0,7} |", Benchmark.FormatSize(BufferSizes[bufferIndex]));
            }
            stringBuilder.AppendLine();

            stringBuilder.Append("---------+");
            for (int bufferIndex = 0; bufferIndex < BufferSizes.Length; ++bufferIndex)
            {
                stringBuilder.AppendFormat("---------+", Benchmark.FormatSize(BufferSizes[bufferIndex]));
            }
            stringBuilder.AppendLine();

            for (int fileIndex = 0; fileIndex < FileSizes.Length; ++fileIndex)
            {
                stringBuilder.AppendFormat(" {0,7} |", Benchmark.FormatSize(FileSizes[fileIndex]));

                for (int bufferIndex = 0; bufferIndex < BufferSizes.Length; ++bufferIndex)
                {
                    stringBuilder.AppendFormat(" {0,7} |", Benchmark.FormatTimeSpan(times[fileIndex, bufferIndex]));
                }
                stringBuilder.AppendLine();
            }

            // The closing border uses the same widths as the separator line.
            stringBuilder.Append("---------'");
            for (int bufferIndex = 0; bufferIndex < BufferSizes.Length; ++bufferIndex)
            {
                stringBuilder.AppendFormat("---------'", Benchmark.FormatSize(BufferSizes[bufferIndex]));
            }
            stringBuilder.AppendLine();
        }
    }
}
