/*
 * A Unity component that fetches a gzip-compressed JSON response and logs it once parsed. Start
 * builds a service provider and then publishes it through ServiceProvider.Locator. In the editor
 * the provider uses the editor log manager; otherwise it uses NLog, configured from streaming
 * assets, or falls back to Unity logging. It also registers a web request factory set for GZip and
 * a Unity task scheduler. Start then calls RunTest2, which decompresses by hand with Ionic.Zlib,
 * while RunTest reads the same data through the registered factory.
 */
using System;
using System.IO;
using System.Linq;
using Turbine;
using Turbine.DependencyInjection;
using Turbine.Logging;
using Turbine.Logging.NLog;
using Turbine.Net;
using Turbine.Threading.Deferrable;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Turbine.IO.Compression;
using System.IO.Compression;
using Ionic.Zip;
using Turbine.Threading.Tasks.Diagnostics;
using Turbine.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Assets.TestData.User.TelroZa.Scripts {
  public class TestCompressedWebRequests : MonoBehaviour {
    /// <summary>
    /// Logger from the static LogManager, used until Start replaces it with one from the built
    /// provider's ILogManager.
    /// </summary>
    private Turbine.Logging.ILogger logger = LogManager.GetLogger<TestJarWebRequestPerformance>();

    public TestCompressedWebRequests() {
    }

    private Turbine.Logging.ILogger Logger { get { return logger; } set { logger = value; } }
    private ITaskScheduler UnityTaskScheduler { get; set; }

    public void Start() {
      var serviceProvider = ServiceProvider.Build(serviceCollection => {
        if (Application.isEditor) {
          ConfigureEditorServices(serviceCollection);
        }
        else {
          ConfigureReleaseServices(serviceCollection);
        }

        // GZip is the only decompression method set here; RunTest depends on it, since it parses
        // the factory's stream as plain JSON.
        serviceCollection.AddWebRequestFactory(options => {
          options.SupportedCompression = System.Net.DecompressionMethods.GZip;
        });

        serviceCollection.AddUnityTaskScheduler();
      });

      // The locator must be set before ServiceProvider.Current is read, as RunTest does.
      ServiceProvider.Locator = () => serviceProvider;
      Turbine.Unity.MonoBehaviourHost.Initialize();

      Logger = serviceProvider.GetRequiredService<ILogManager>().GetLogger<TestJarWebRequestPerformance>();
      UnityTaskScheduler = new OverheadTrackingTaskScheduler(serviceProvider.GetRequiredService<IUnityTaskScheduler>());

      RunTest2();
    }

    protected void ConfigureEditorServices(IServiceCollection services) {
      services.AddEditorLogManager();
    }

    /// <summary>
    /// Registers NLog and returns when NLog.xml can be opened through Jar and read. If anything in
    /// that block throws, only the message is logged and execution falls through to registering the
    /// Unity log manager instead.
    /// </summary>
    protected void ConfigureReleaseServices(IServiceCollection services) {
      try {
        var nlogPath = Path.Combine(Application.streamingAssetsPath, "NLog.xml");
        var initializedNLog = false;

        using(var stream = Jar.Open(nlogPath))
        using(var reader = new StreamReader(stream)) {
          var nlogContent = reader.ReadToEnd();

          Debug.Log(string.Format("Initializing NLog from {0}:\n\n{1}\n\n", nlogPath, nlogContent));
          services.AddNLog().WithXmlConfiguration(nlogPath, nlogContent);
          initializedNLog = true;
        }

        // The flag is set only as the last step inside the using block, so the early return
        // happens only after NLog was registered.
        if (initializedNLog) {
          Debug.Log(string.Format("NLog configuration: {0}", NLog.LogManager.Configuration));
          return;
        }
      }
      catch (Exception exc) {
        Debug.Log(string.Format("Error initializing NLog: {0}", exc.Message));
      }

      Debug.Log(string.Format("NLog configuration: {0}", NLog.LogManager.Configuration));
      services.AddUnityLogManager();
    }

    public void RunTest() {
      var webRequestFactory = ServiceProvider.Current.GetRequiredService<IWebRequestFactory>();

      webRequestFactory
        .Create("http://httpbin.org/gzip")
        .GetResponseStreamDeferred()
        .Then(stream => {
          // The stream is parsed directly, with no decompression step of its own.
          using(var reader = new StreamReader(stream))
          using(var jsonReader = new JsonTextReader(reader)) {
            var rootToken = JToken.ReadFrom(jsonReader);

            Logger.Info("Result: {0}", rootToken);
          }
        })
        .Catch(exc => {
          Logger.Error("Failed to get data: {0}", exc);
        });
    }

    public void RunTest2() {
      try {
        var request = System.Net.WebRequest.Create("http://httpbin.org/gzip");
        // Asks the server for a gzip body; the raw response stream is treated as gzip data and
        // wrapped in a GZipStream below.
        request.Headers[System.Net.HttpRequestHeader.AcceptEncoding] = "gzip";

        var response = request.GetResponse();
        var responseStream = response.GetResponseStream();

        var decompressionStream = new Ionic.Zlib.GZipStream(responseStream, Ionic.Zlib.CompressionMode.Decompress);

        using(var reader = new StreamReader(decompressionStream))
        using(var jsonReader = new JsonTextReader(reader)) {
          var rootToken = JToken.ReadFrom(jsonReader);

          Logger.Info("Result: {0}", rootToken);
        }
      }
      catch (Exception exc) {
        // Any failure in the request, the decompression or the JSON parse is logged here and not
        // rethrown.
        Logger.Error("Failed to get data: {0}", exc);
      }
    }
  }
}
