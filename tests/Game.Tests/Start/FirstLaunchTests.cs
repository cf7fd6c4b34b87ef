using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// The first launch (README): without --skip-ftue a new player gets the FTUE, the sequence FTUEModel picks played
    /// by the FTUE scene's FTUEManager, and RoninGame loads the City when FTUEModel finishes it; there the City
    /// tutorial (version 2) runs. The next launch on that device goes straight to the City.
    /// </summary>
    public class FirstLaunchTests
    {
        /// <summary>
        /// Bounds both the line reading and the wait for exit in each run; it matches the 6000
        /// frames passed to the player.
        /// </summary>
        static readonly TimeSpan Limit = TimeSpan.FromSeconds(100);

        [Fact]
        public void TheTutorialHandsOverToTheCityWhoseTutorialRuns_TheNextLaunchGoesToTheCity()
        {
            // A unique folder per test run, so no device state is left over from earlier runs.
            string work = Path.Combine(Path.GetTempPath(), "first-launch-test-" + Guid.NewGuid().ToString("N"));
            try
            {
                string first = Run(work, "tutorial_step=[complete]", "--fresh");
                int at = 0;
                foreach (string step in new[] { "LOAD: Entered state FTUE", "funnel_step=[ftue_complete]", "LOAD: Entered state CITY",
                                                "tutorial_name=[tutorial_City_Intro]", "tutorial_step=[start]", "tutorial_step=[complete]" })
                {
                    // Each search starts where the previous milestone was found, which enforces
                    // the order. For example, if "tutorial_step=[start]" is found at index 500,
                    // "tutorial_step=[complete]" is searched for only from 500 on.
                    at = first.IndexOf(step, at, StringComparison.Ordinal);
                    Assert.True(at >= 0, step + " after the steps before it\n" + StartTests.Tail(first));
                }
                // The indented "   at FTUE" form is a stack-trace frame, so this checks that no
                // exception passed through FTUE code.
                Assert.DoesNotContain("   at FTUE", first);
                Assert.Contains("TutorialSequenceComplete", File.ReadAllText(Path.Combine(work, "persistent", "PlayerPrefs.txt")));

                // No --fresh this time, so the player reuses the persistent folder the first run
                // wrote.
                string next = Run(work, "Loading complete! Raising Curtain.");
                Assert.Contains("LOAD: Entered state CITY", next);
                Assert.DoesNotContain("LOAD: Entered state FTUE", next);
            }
            finally
            {
                // Errors during cleanup are ignored, so a locked file cannot fail a test that has
                // already passed.
                try { Directory.Delete(work, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }

        /// <summary>Runs the player on the device folder under <paramref name="work"/> until it prints <paramref name="last"/>,
        /// then quits it; gives its output.</summary>
        static string Run(string work, string last, params string[] options)
        {
            // Uses the dotnet host named by DOTNET_HOST_PATH when it is set, else "dotnet" from
            // PATH.
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                WorkingDirectory = Directory.CreateDirectory(work).FullName,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "UnityPlayer.dll"), "--root", StartTests.FindRoot(),
                                           "--persistent", Path.Combine(work, "persistent"), "--port", "0", "--frames", "6000" })
                start.ArgumentList.Add(arg);
            foreach (string option in options)
                start.ArgumentList.Add(option);

            var log = new StringBuilder();
            var lines = new BlockingCollection<string>();
            using (var process = new Process { StartInfo = start })
            {
                // A null line marks the end of standard output; CompleteAdding then makes TryTake
                // return false once the queue is drained, instead of waiting out the limit.
                process.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); else lines.CompleteAdding(); };
                // Standard error goes straight into the log with a prefix and is never matched
                // against the awaited line.
                process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (log) log.AppendLine("stderr: " + e.Data); };
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                try
                {
                    var clock = Stopwatch.StartNew();
                    bool quit = false;
                    string line;
                    // Each take waits only for the time left, so the whole loop stays within
                    // Limit.
                    while (clock.Elapsed < Limit && lines.TryTake(out line, Limit - clock.Elapsed))
                    {
                        lock (log) log.AppendLine(line);
                        // The flag makes /quit go out once, even if the awaited line appears
                        // again.
                        if (!quit && line == last)
                        {
                            process.StandardInput.WriteLine("/quit");
                            quit = true;
                        }
                    }
                    // Waits at least one second for exit, even when the reading loop used up the
                    // whole limit.
                    Assert.True(process.WaitForExit((int)Math.Max(1000, (Limit - clock.Elapsed).TotalMilliseconds)), "the player stops within the limit");
                }
                finally
                {
                    // Kills the whole process tree if the player is still running, for example
                    // after a failed assertion.
                    if (!process.HasExited) process.Kill(true);
                }
                Assert.True(process.ExitCode == 0, "exit code " + process.ExitCode + "\n" + StartTests.Tail(log.ToString()));
            }
            return log.ToString();
        }
    }
}
