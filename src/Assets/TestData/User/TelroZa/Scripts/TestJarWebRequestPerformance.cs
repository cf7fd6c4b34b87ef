/*
 * A Unity benchmark that reads entries from the streaming-assets archive through a web request
 * factory and logs how long each stage took. Start sets up logging and wraps the Unity scheduler
 * in an overhead tracker. RunJarRequestPerformanceTesting builds a second provider whose request
 * handler is picked by the UI toggles, and PerformJarRequestPerformanceTesting resets the
 * counters, picks schedulers and starts GetNextEntry at index 0. Each entry's final continuation
 * calls GetNextEntry for the next index, so entries are read strictly one after another. Update
 * shows a smoothed frame rate and, while the start button is disabled, the elapsed time and
 * progress.
 */
using System;
using System.IO;
using System.Linq;
using Turbine;
using Turbine.DependencyInjection;
using Turbine.IO;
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
using ZipFile = Ionic.Zip.ZipFile;
using Turbine.Threading.Tasks.Diagnostics;
using Turbine.Threading.Tasks;

namespace Assets.TestData.User.TelroZa.Scripts {
  public class TestJarWebRequestPerformance : MonoBehaviour {
    public Toggle useWwwJarLoaderToggle;
    public Toggle useJarCacheToggle;
    public Toggle useThreadToStartRequestsToggle;
    public Dropdown processThreadDropdown;
    public Button startButton;
    public Text currentTimeText;
    public Text statusText;
    public Text fpsText;
    public Slider targetFramerateSlider;

    public int logStatusInterval = 10;
    /// <summary>
    /// Upper bound on archive entries to walk; skipped entries count toward it too.
    /// </summary>
    public int maxEntriesToRead = 1000;

    private Turbine.Logging.ILogger logger = LogManager.GetLogger<TestJarWebRequestPerformance>();

    private DateTime startTime;
    private ITaskScheduler startRequestTaskScheduler;
    private ITaskScheduler processingTaskScheduler;

    private TimeSpan createRequestTime = TimeSpan.Zero;
    private TimeSpan getResponseTime = TimeSpan.Zero;
    private TimeSpan getResponseDeferredTime = TimeSpan.Zero;
    private TimeSpan getNextEntryTime = TimeSpan.Zero;
    private TimeSpan timeSpentReadingStream = TimeSpan.Zero;

    private long maxEntries;
    private int currentIndex;

    /// <summary>
    /// A single 10 MB buffer reused for every entry; reuse works because only one entry is copied
    /// at a time.
    /// </summary>
    private MemoryStream memoryStream = new MemoryStream(10 * Benchmark.Mb);

    public TestJarWebRequestPerformance() {
    }

    private Turbine.Logging.ILogger Logger { get { return logger; } set { logger = value; } }
    private IWebRequestFactory WebRequestFactory { get; set; }
    private ITaskScheduler UnityTaskScheduler { get; set; }

    /// <summary>
    /// Exponential moving average of frame time, updated in Update with a weight of 0.1: from 0.016
    /// with a 0.026 frame it becomes 0.016 + 0.1 × 0.010 = 0.017.
    /// </summary>
    private float deltaTime = 0.0f;

    public void Start() {
      targetFramerateSlider.value = 60;

      var serviceProvider = ServiceProvider.Build(serviceCollection => {
        if (Application.isEditor) {
          ConfigureEditorServices(serviceCollection);
        }
        else {
          ConfigureReleaseServices(serviceCollection);
        }

        serviceCollection.AddUnityTaskScheduler();
      });

      ServiceProvider.Locator = () => serviceProvider;
      Logger = serviceProvider.GetRequiredService<ILogManager>().GetLogger<TestJarWebRequestPerformance>();

      UnityTaskScheduler = new OverheadTrackingTaskScheduler(serviceProvider.GetRequiredService<IUnityTaskScheduler>());
    }

    protected void ConfigureEditorServices(IServiceCollection services) {
      services.AddEditorLogManager();
    }

    protected void ConfigureReleaseServices(IServiceCollection services) {
      try {
        var nlogPath = Path.Combine(Application.streamingAssetsPath, "NLog.xml");
        var initializedNLog = false;

        using (var stream = Jar.Open(nlogPath))
        using (var reader = new StreamReader(stream)) {
          var nlogContent = reader.ReadToEnd();

          Debug.Log(string.Format("Initializing NLog from {0}:\n\n{1}\n\n", nlogPath, nlogContent));
          services.AddNLog().WithXmlConfiguration(nlogPath, nlogContent);
          initializedNLog = true;
        }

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

    public void UpdateTargetFramerate() {
      // The slider's float value is truncated to an int, so 59.9 becomes 59.
      Application.targetFrameRate = (int)targetFramerateSlider.value;
    }

    public void RunJarRequestPerformanceTesting() {
      // This provider is used only to obtain the factory; ServiceProvider.Locator still returns
      // the provider built in Start.
      var serviceProvider = ServiceProvider.Build(serviceCollection => {
        System.Net.ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => {
          // Accepts a server certificate only when there are no SSL policy errors.
          return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        };

        serviceCollection.AddWebRequestFactory(options => {
          options.BufferResponseStreams = true;
          options.ResponseStreamBufferSize = 4096;

          // With the toggle on, only paths that Jar.IsSupportedPath accepts go to the WWW-based
          // handler; otherwise every request goes to the Jar handler, with caching set by its
          // toggle.
          if (useWwwJarLoaderToggle.isOn) {
            var filteredOptions = new FilteredWebRequestFactoryOptions() {
              ShouldProcessFilter = Jar.IsSupportedPath
            };

            filteredOptions.WebRequestHandlers.Add(new WWWRequestFactory());
            options.WebRequestHandlers.Add(new FilteredWebRequestFactory(filteredOptions));
          }
          else {
            options.WebRequestHandlers.Add(new JarWebRequestFactory(new JarWebRequestFactoryOptions() {
              UseCache = useJarCacheToggle.isOn
            }));
          }
        });
      });

      WebRequestFactory = serviceProvider.GetRequiredService<IWebRequestFactory>();
      PerformJarRequestPerformanceTesting();
    }

    private void PerformJarRequestPerformanceTesting() {
      startButton.interactable = false;
      startTime = DateTime.Now;
      createRequestTime = TimeSpan.Zero;
      getResponseTime = TimeSpan.Zero;
      getResponseDeferredTime = TimeSpan.Zero;
      getNextEntryTime = TimeSpan.Zero;
      timeSpentReadingStream = TimeSpan.Zero;

      (UnityTaskScheduler as OverheadTrackingTaskScheduler).Reset();

      startRequestTaskScheduler = useThreadToStartRequestsToggle.isOn
        ? new OverheadTrackingTaskScheduler(ThreadPoolTaskScheduler.Instance)
        : new OverheadTrackingTaskScheduler(ImmediateTaskScheduler.Instance);

      // Dropdown index 0 selects a new Unity scheduler, 1 the thread pool, and any other value
      // runs processing inline.
      switch (processThreadDropdown.value) {
        case 0: processingTaskScheduler = new OverheadTrackingTaskScheduler(new Turbine.Threading.Tasks.UnityTaskScheduler()); break;
        case 1: processingTaskScheduler = new OverheadTrackingTaskScheduler(ThreadPoolTaskScheduler.Instance); break;
        default: processingTaskScheduler = new OverheadTrackingTaskScheduler(ImmediateTaskScheduler.Instance); break;
      }

      Logger.Info(">>? ---------------------------------------------------------------------");
      Logger.Info(">>? Use WWW Jar Loader:               {0}", useWwwJarLoaderToggle.isOn);
      Logger.Info(">>? Use Jar Cache:                    {0}", useJarCacheToggle.isOn);
      Logger.Info(">>? Start Request Scheduler:          {0}", (startRequestTaskScheduler as OverheadTrackingTaskScheduler).BaseTaskScheduler.GetType().Name);
      Logger.Info(">>? Processing Scheduler:             {0}", (processingTaskScheduler as OverheadTrackingTaskScheduler).BaseTaskScheduler.GetType().Name);

      maxEntries = 0;

      Logger.Info("Streaming assets path: {0}", Application.streamingAssetsPath);
      var path = Application.streamingAssetsPath;
      var archive = Jar.GetArchive(path);

      // With maxEntriesToRead 1000 and 250 archive entries this gives 250.
      maxEntries = Math.Min(maxEntriesToRead, archive.Entries.Count);
      GetNextEntry(archive, 0);
    }

    private void SetStatus(string format, params object[] args) {

    }

    public void Update() {
      deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
      float msec = deltaTime * 1000.0f;
      float fps = 1.0f / deltaTime;
      // Arguments are in reverse order of use: a deltaTime of 0.0167 shows "60 fps (16.7 ms)".
      fpsText.text = string.Format("{1:0.} fps ({0:0.0} ms)", msec, fps);

      // A disabled start button marks a run in progress.
      if (!startButton.interactable) {
        UpdateTime();
        UpdateStatus();
      }
    }

    private void UpdateStatus() {
      statusText.text = string.Format("Read {0}/{1} entries.", currentIndex, maxEntries);
    }

    private void UpdateTime() {
      currentTimeText.text = string.Format("{0:hh\\:mm\\:ss}", (DateTime.Now - startTime));
    }

    /// <summary>
    /// Walks the archive one entry per call; index is the archive position, not a count of files
    /// read. Skipped entries recurse right away on the current stack, and read entries continue
    /// from the Unity scheduler after their copy ends.
    /// </summary>
    private void GetNextEntry(ZipFile archive, int index) {
      currentIndex = index;

      // Done: one last Update refreshes the display, the button is re-enabled and the totals are
      // logged.
      if (index >= maxEntries) {
        Update();
        startButton.interactable = true;
        Logger.Info(">>? -------");
        Logger.Info(">>? Start request scheduler overhead: {0:hh\\:mm\\:ss}", (startRequestTaskScheduler as OverheadTrackingTaskScheduler).Overhead);
        Logger.Info(">>? Processing scheduler overhead:    {0:hh\\:mm\\:ss}", (processingTaskScheduler as OverheadTrackingTaskScheduler).Overhead);
        Logger.Info(">>? Unity task scheudler overhead:    {0:hh\\:mm\\:ss}", (UnityTaskScheduler as OverheadTrackingTaskScheduler).Overhead);
        Logger.Info(">>? -------");
        Logger.Info(">>? GetResponseDeferred wait:         {0:hh\\:mm\\:ss}", getResponseTime);
        Logger.Info(">>? GetResponseStreamDeferred wait:   {0:hh\\:mm\\:ss}", getResponseDeferredTime);
        Logger.Info(">>? GetNextEntry wait:                {0:hh\\:mm\\:ss}", getNextEntryTime);
        Logger.Info(">>? -------");
        Logger.Info(">>! Total time:                       {0:hh\\:mm\\:ss}", DateTime.Now - startTime);
        return;
      }

      // Enumerates from the first entry on every call to reach the one at index.
      var entry = archive.Entries.Skip(index).First();

      // Skips names containing /bin/, names outside assets/, and names whose file name without
      // extension is empty, such as the directory entry "assets/img/".
      if (entry.FileName.Contains("/bin/") || !entry.FileName.StartsWith("assets/") || Path.GetFileNameWithoutExtension(entry.FileName).Length == 0) {
        GetNextEntry(archive, ++index);
        return;
      }

      // Strips the 7-character "assets/" prefix, so "assets/img/a.png" maps to
      // streamingAssetsPath/img/a.png.
      var entryPath = Path.Combine(Application.streamingAssetsPath, entry.FileName.Substring(7));
      // One stopwatch per entry is carried through the chain: each step adds the elapsed time to
      // its own counter and restarts it, so the counters split the entry's time between stages.
      var stopwatch = new System.Diagnostics.Stopwatch();

      startRequestTaskScheduler.QueueTask(() => {
        stopwatch.Start();

        var request = WebRequestFactory.Create(entryPath);

        createRequestTime += stopwatch.Elapsed;
        stopwatch.Reset();
        stopwatch.Start();

        request
          .GetResponseDeferred()
          .ThenWaitFor(response => {
            getResponseTime += stopwatch.Elapsed;
            stopwatch.Reset();
            stopwatch.Start();

            // The next step runs only when the response stream is ready.
            return response.GetResponseStreamDeferred();
          })
          .Then(processingTaskScheduler, stream => {
            getResponseDeferredTime += stopwatch.Elapsed;
            stopwatch.Reset();
            stopwatch.Start();

            // Rewinding makes each entry overwrite the buffer from the start.
            memoryStream.Position = 0;
            stream.StreamTo(memoryStream);

            timeSpentReadingStream += stopwatch.Elapsed;
            stopwatch.Reset();
            stopwatch.Start();
          })
          .Then(UnityTaskScheduler, () => {
            getNextEntryTime += stopwatch.Elapsed;

            // The next entry starts only here, after this one is fully copied, which keeps one
            // request in flight and one writer on memoryStream.
            GetNextEntry(archive, ++index);
          })
          .Catch(exc => {
            Logger.Error("Failed to get jar entry {0}: {1}", entry.FileName, exc);
            throw exc;
          });
      });
    }
  }
}
