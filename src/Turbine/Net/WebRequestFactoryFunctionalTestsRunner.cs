/*
 * Runs the shared web request functional tests inside Unity when the component starts, then logs
 * each result. Start sets up the host and a task scheduler, registers every test method of the
 * nested subclass twice (once against an HTTP base URL and once against HTTPS), runs the list, and
 * logs passes, unsupported features and failures with a timing suffix from GetTimeString.
 */
using System;
using System.Linq;
using Turbine.Logging;
using Turbine.Testing;
using Turbine.Testing.Exceptions;
using Turbine.Threading.Tasks;
using Turbine.Unity;
using UnityEngine;

namespace Turbine.Net
{
    public class WebRequestFactoryFunctionalTestsRunner : MonoBehaviour
    {
        private Turbine.Logging.ILogger Logger = LogManager.GetLogger<WebRequestFactoryFunctionalTestsRunner>();

        public WebRequestFactoryFunctionalTestsRunner()
        {
        }

        private IUnityTaskScheduler UnityTaskScheduler { get; set; }

        private void Start()
        {
            MonoBehaviourHost.Initialize();

            UnityTaskScheduler = new UnityTaskScheduler();

            var builder = new TestCaseListBuilder();
            // The two name patterns give the HTTP and HTTPS copies of each test their own prefix,
            // so they can be told apart in the log.
            builder.AddClassMethods<iOSWebRequestFactoryFunctionalTests>(
                ctor: () => { return new iOSWebRequestFactoryFunctionalTests { HttpBinBaseUrl = new Uri("http://httpbin.org/") }; },
                name: "HTTP: {1}");
            builder.AddClassMethods<iOSWebRequestFactoryFunctionalTests>(
                ctor: () => { return new iOSWebRequestFactoryFunctionalTests { HttpBinBaseUrl = new Uri("https://httpbin.org/") }; },
                name: "HTTPS: {1}");
            var testCases = builder.Build();

            var runner = new TestRunner(testCases);
            var results = runner.Run();
            // Sorting by name makes the log order independent of the order the runner finished the
            // tests in.
            foreach (var testResult in results.Results.OrderBy(tr => tr.TestInfo.Name))
            {
                var timeString = GetTimeString(testResult.Time);

                if (testResult.Passed)
                {
                    Logger.Info("<b><color=#33FF33>Passed</color></b>\t\t{0} {1}\n\n", testResult.TestInfo.Name, timeString);
                }
                else if (testResult.Exception is FeatureNotSupportedException)
                {
                    // Unsupported features are logged at info level with only the message, so they
                    // are kept apart from real failures.
                    Logger.Info("<b><color=white>Not Supported</color></b>\t{0} {1}\n\n{2}\n\n",
                        testResult.TestInfo.Name, timeString, testResult.Exception.Message);
                }
                else
                {
                    Logger.Error("<b><color=red>Failed</color></b>\t\t{0} {1}\n\n{2}\n\n",
                        testResult.TestInfo.Name, timeString, testResult.Exception);
                }
            }
        }

        private string GetTimeString(TimeSpan time)
        {
            // A zero duration gives no suffix. Above one second the time is shown in seconds, so
            // 1.5 s gives "(1.5 seconds)". Otherwise it is shown in milliseconds, so exactly 1 s
            // gives "(1000 ms)".
            if (time.TotalMilliseconds == 0)
                return string.Empty;
            if (time.TotalSeconds > 1)
                return string.Format("({0} seconds)", time.TotalSeconds);
            return string.Format("({0} ms)", time.TotalMilliseconds);
        }

        private class iOSWebRequestFactoryFunctionalTests : WebRequestFactoryFunctionalTests
        {
            public iOSWebRequestFactoryFunctionalTests()
                : base()
            {
            }

            protected override IWebRequestFactory CreateWebRequestFactory(bool enableCompression)
            {
                // Enabling compression turns on both GZip and Deflate, so a single factory can
                // serve both the gzip test and the deflate test.
                return new WebRequestFactory(new WebRequestFactoryOptions
                {
                    SupportedCompression = enableCompression ? System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate : System.Net.DecompressionMethods.None,
                });
            }
        }
    }
}
