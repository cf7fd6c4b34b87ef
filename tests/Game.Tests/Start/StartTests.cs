using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests.Start
{
    /// <summary>
    /// The start (README): the Unity player stand-in runs the game against the game-server stand-in in a child
    /// process, as `dotnet run --project stubs/UnityPlayer` does, and lines typed on its standard input go to the
    /// game's admin console.
    /// </summary>
    public class StartTests
    {
        static readonly TimeSpan Limit = TimeSpan.FromSeconds(100);

        [Fact]
        public void ReturningPlayerReachesTheCityAndPlayerInfoPrintsTheStoredPlayer()
        {
            string root = FindRoot();
            string player = Path.Combine(AppContext.BaseDirectory, "UnityPlayer.dll");
            Assert.True(File.Exists(player), "the player stand-in is built beside the tests: " + player);
            string work = Path.Combine(Path.GetTempPath(), "start-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(work);

            var log = new StringBuilder();
            var lines = new BlockingCollection<string>();
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                WorkingDirectory = work,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            // A returning player (intro and tutorial done) on a fresh device folder; the server on a free port;
            // 6000 frames = 100 s at 60 frames a second.
            foreach (string arg in new[] { player, "--root", root, "--persistent", Path.Combine(work, "persistent"), "--fresh",
                                           "--skip-intro", "--skip-ftue", "--port", "0", "--frames", "6000" })
                start.ArgumentList.Add(arg);

            using (var process = new Process { StartInfo = start })
            {
                // A null line marks the end of output and completes the queue, so the loop below
                // can stop before the time limit.
                process.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); else lines.CompleteAdding(); };
                process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (log) log.AppendLine("stderr: " + e.Data); };
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                try
                {
                    var clock = Stopwatch.StartNew();
                    // The flags stay true once set, so the curtain and City lines may arrive in
                    // either order.
                    bool curtain = false, city = false, typed = false, quit = false;
                    string line;
                    while (clock.Elapsed < Limit && lines.TryTake(out line, Limit - clock.Elapsed))
                    {
                        lock (log) log.AppendLine(line);
                        curtain |= line == "Loading complete! Raising Curtain.";
                        city |= line == "scene_type=[City]";
                        if (!typed && curtain && city)
                        {
                            process.StandardInput.WriteLine("player info");
                            typed = true;
                        }
                        else if (typed && !quit && line.TrimStart().StartsWith("\"name\":"))
                        {
                            process.StandardInput.WriteLine("/quit");
                            quit = true;
                        }
                    }
                    Assert.True(process.WaitForExit((int)Math.Max(1000, (Limit - clock.Elapsed).TotalMilliseconds)), "the player stops within the limit");
                }
                finally
                {
                    if (!process.HasExited) process.Kill(true);
                    // The device folder is removed before the assertions; everything they need is
                    // already in the log.
                    try { Directory.Delete(work, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
                }

                string text = log.ToString();
                Assert.True(process.ExitCode == 0, "exit code " + process.ExitCode + "\n" + Tail(text));
                Assert.Contains("scene_type=[City]", text);
                Assert.Contains("LOAD: City requirements loaded.", text);
                Assert.Contains("Loading complete! Raising Curtain.", text);

                // The player the server's login made, and its record as the server stores it (player-info service).
                Match login = Regex.Match(text, @"Session token received for player ([0-9a-f-]{36})");
                Assert.True(login.Success, Tail(text));
                Assert.Contains("player info <b><color=lime>SUCCESS</color></b>", text);
                string info = text.Substring(text.IndexOf("Player Info:", StringComparison.Ordinal));
                // The expected name is "Player" plus the first eight hex digits of the id without
                // hyphens; for example, id 3f2a9c10-... gives "Player3f2a9c10".
                Assert.Contains("\"name\": \"Player" + login.Groups[1].Value.Replace("-", "").Substring(0, 8) + "\"", info);
                Assert.Contains("\"rename_tokens\": 1", info);
            }
        }

        /// <summary>
        /// Keeps the last 4000 characters, so failure messages stay short but still show how the
        /// output ended.
        /// </summary>
        internal static string Tail(string text) => text.Length > 4000 ? text.Substring(text.Length - 4000) : text;

        /// <summary>The project folder: above the test's binaries, else above this source file.</summary>
        internal static string FindRoot([CallerFilePath] string source = null)
        {
            // Searches upward first from the test binaries, then from the folder of this source
            // file (filled in by CallerFilePath), and returns the first ancestor that contains
            // src/Assets.
            foreach (string start in new[] { AppContext.BaseDirectory, Path.GetDirectoryName(source) })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                    if (Directory.Exists(Path.Combine(dir.FullName, "src", "Assets"))) return dir.FullName;
            throw new DirectoryNotFoundException("src/Assets above " + AppContext.BaseDirectory);
        }
    }
}
