/*
 * Builds a log manager through AddNLog().WithXmlConfiguration with an in-memory NLog target whose
 * layout uses the Unity layout renderers, then checks the rendered line in editor and player mode.
 * The constructor points UnityEnvironment.Locator at a local Environment whose IsEditor and
 * PersistentDataPath the tests set. LastLine reads the newest line from the memory target. Dispose
 * clears NLog's configuration, LogManager.Current and the locator, because all three are
 * process-wide.
 */
using System;
using NLog.Targets;
using Turbine.DependencyInjection;
using Turbine.Logging;
using Turbine.Logging.NLog;
using UnityEngine;
using Xunit;
using IUnityEnvironment = global::Turbine.Unity.IUnityEnvironment;
using UnityEnvironment = global::Turbine.Unity.UnityEnvironment;

namespace Game.Tests.Turbine.Unity
{
    /// <summary>
    /// Turbine.Unity.NLog: AddNLog().WithXmlConfiguration as RoninGame.ConfigureLogging calls it, with a
    /// configuration that uses the Unity layout renderers; the game's loggers write through NLog.
    /// </summary>
    [Collection(UnityPlayerCollection.Name)]
    public class NLogLayoutRendererTests : IDisposable
    {
        /// <summary>
        /// throwConfigExceptions makes a bad configuration throw during construction. The Debug
        /// minimum level is why Trace messages are not written.
        /// </summary>
        private const string Config = @"<?xml version=""1.0"" encoding=""utf-8"" ?>
<nlog xmlns=""http://www.nlog-project.org/schemas/NLog.xsd"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" throwConfigExceptions=""true"">
  <targets>
    <target name=""memory"" xsi:type=""Memory""
            layout=""${persistent-data-path}|${unity-colored-by-level:inner=${message}}|${unity-bold:inner=${logger}}|${unity-size:size=20:inner=${level}}|${unity-color:color=cyan:inner=c}|${unity-italic:inner=i}"" />
  </targets>
  <rules>
    <logger name=""*"" minlevel=""Debug"" writeTo=""memory"" />
  </rules>
</nlog>";

        /// <summary>
        /// Only PersistentDataPath and IsEditor can be set; the tests change IsEditor between
        /// cases.
        /// </summary>
        private sealed class Environment : IUnityEnvironment
        {
            public string DataPath => null;
            public string PersistentDataPath { get; set; }
            public string StreamingAssetsPath => null;
            public bool IsEditor { get; set; }
            public bool IsPlaying => true;
            public bool IsDebugBuild => false;
            public RuntimePlatform Platform => RuntimePlatform.LinuxPlayer;
            public NetworkReachability NetworkReachability => NetworkReachability.NotReachable;
        }

        private readonly Environment environment = new Environment { PersistentDataPath = "/data/game" };
        private readonly ILogManager logManager;

        public NLogLayoutRendererTests()
        {
            UnityEnvironment.Locator = () => environment;
            var services = new BasicServiceCollection();
            services.AddNLog().WithXmlConfiguration("NLog.config", Config);
            logManager = (ILogManager)new BasicServiceProvider(services).GetService(typeof(ILogManager));
        }

        public void Dispose()
        {
            global::NLog.LogManager.Configuration = null;
            LogManager.Current = null;
            UnityEnvironment.Locator = null;
        }

        private static string LastLine()
        {
            var target = global::NLog.LogManager.Configuration.FindTargetByName<MemoryTarget>("memory");
            // Logs gains one line per write, so its last element is the most recent message.
            return target.Logs[target.Logs.Count - 1];
        }

        [Fact]
        public void InTheEditor_TheRenderersAddUnityRichTextTags()
        {
            environment.IsEditor = true;
            var log = logManager.GetLogger("Boot");

            log.Warn("loading {0}", "city");
            // In the editor the message is coloured by level (Warn gives yellow, Error red), and
            // each other wrapper adds its rich-text tag around its inner text.
            Assert.Equal("/data/game|<color=yellow>loading city</color>|<b>Boot</b>|<size=20>Warn</size>|<color=cyan>c</color>|<i>i</i>", LastLine());

            log.Error("failed");
            Assert.StartsWith("/data/game|<color=red>failed</color>|", LastLine());
        }

        [Fact]
        public void InAPlayer_TheTextStaysPlain_AndDisabledLevelsAreDropped()
        {
            environment.IsEditor = false;
            var log = logManager.GetLogger("Boot");

            log.Info("ready");
            // Outside the editor each wrapper renders only its inner text.
            Assert.Equal("/data/game|ready|Boot|Info|c|i", LastLine());

            Assert.False(log.IsTraceEnabled());
            log.Trace("noise");
            // The last line is unchanged, which shows the Trace call wrote nothing.
            Assert.Equal("/data/game|ready|Boot|Info|c|i", LastLine());
        }
    }
}
