using System;
using System.Net;
using Turbine;
using Turbine.DependencyInjection;
using Turbine.Net;
using Turbine.Net.Android;

namespace Game.Tests.Turbine.Net
{
    /// <summary>
    /// Runs the first commit's WebRequestFactoryFunctionalTests against the web request factory the game
    /// registers (RoninGame.ConfigureWebRequestFactory: AddAndroidWebRequestFactory, a 4096-byte response
    /// buffer), with an httpbin-style echo listener on 127.0.0.1 as the base URL.
    /// </summary>
    public class GameWebRequestFactoryFunctionalTests : WebRequestFactoryFunctionalTests, IDisposable
    {
        private readonly HttpBinEchoServer server = new HttpBinEchoServer();

        public GameWebRequestFactoryFunctionalTests()
        {
            HttpBinBaseUrl = server.BaseUrl;
        }

        protected override IWebRequestFactory CreateWebRequestFactory(bool enableCompression)
        {
            var services = new BasicServiceCollection();
            services.AddAndroidWebRequestFactory(options =>
            {
                options.NativeResponseBufferLength = 4096;
                options.SupportedCompression = enableCompression ? DecompressionMethods.GZip | DecompressionMethods.Deflate : DecompressionMethods.None;
            });
            return new BasicServiceProvider(services).GetRequiredService<IWebRequestFactory>();
        }

        public void Dispose()
        {
            server.Dispose();
        }
    }
}
