// Stands in for the Unity player: the native program that opens a Unity game. It sets the player's folders, starts
// the game-server stand-in, loads the first scene (whose objects Unity would read from the scene files, built here
// by PlayerScenes), runs frames until the game quits or a frame limit passes, and passes lines typed on standard input
// to the game's admin console (AdminConsole). Debug output goes to the console.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace StandIns
{
    public static class UnityPlayer
    {
        const string Usage =
@"UnityPlayer: runs the game client as the Unity player would, against the GameServer stand-in.
  dotnet run --project stubs/UnityPlayer [-- options]
Options:
  --frames N        stop after N frames (default 18000, 5 minutes at 60 frames a second; 0 = until the game quits)
  --editor-tool     start the editor tool's scene (RoninEditorToolBootstrapper) instead of the game's
  --persistent DIR  persistentDataPath (default ./persistent under the working directory)
  --fresh           empty persistentDataPath first (a first launch: new account, no caches, intro not seen)
  --skip-intro      mark the intro as already seen (PlayerPrefs IntroComplete = 1) before the first frame
  --skip-ftue       mark the tutorial as done (PlayerPrefs FTUEComplete = 1) before the first frame: the game goes
                    straight to the City as for a returning player (without it a first launch runs the FTUE first)
  --no-server       don't start the GameServer stand-in (one is already listening on its port)
  --port N          run the GameServer stand-in on port N (0 = a free one) instead of 47810, the port the shipped
                    ClientBootstrapperConfiguration.xml names; the game then reads a copy of StreamingAssets
                    (./StreamingAssets-N) whose configuration names that port
  --root DIR        the project folder holding src/Assets (default: found from the working directory)
Lines typed on standard input go to the game's admin console (try: help, player info, inventory log, pref ...).
Player lines: /quit (close the game), /pause and /resume (the app goes to and comes back from background).";

        public static int Main(string[] args)
        {
            int frames = 18000, port = StandIns.GameServer.DefaultPort;
            bool editorTool = false, fresh = false, skipIntro = false, skipFtue = false, startServer = true;
            string persistent = null, root = null;
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                string Next() { if (i + 1 >= args.Length) throw new ArgumentException(a + " needs a value"); return args[++i]; }
                try
                {
                    switch (a)
                    {
                        case "--frames": frames = int.Parse(Next(), CultureInfo.InvariantCulture); break;
                        case "--editor-tool": editorTool = true; break;
                        case "--persistent": persistent = Next(); break;
                        case "--fresh": fresh = true; break;
                        case "--skip-intro": skipIntro = true; break;
                        case "--skip-ftue": skipFtue = true; break;
                        case "--no-server": startServer = false; break;
                        case "--root": root = Next(); break;
                        case "--port": port = int.Parse(Next(), CultureInfo.InvariantCulture); break;
                        case "-h": case "--help": Console.WriteLine(Usage); return 0;
                        default: throw new ArgumentException("unknown option " + a);
                    }
                }
                catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException)
                {
                    Console.Error.WriteLine(e.Message);
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
            }

            root = root != null ? Path.GetFullPath(root) : FindRoot();
            if (root == null)
            {
                Console.Error.WriteLine("[player] can't find src/Assets above the working directory or the program; give --root.");
                return 2;
            }
            string assets = Path.Combine(root, "src", "Assets");
            persistent = Path.GetFullPath(persistent ?? Path.Combine(Directory.GetCurrentDirectory(), "persistent"));
            if (fresh && Directory.Exists(persistent)) Directory.Delete(persistent, true);

            ServerProcess server = null;
            string streamingAssets = Path.Combine(assets, "StreamingAssets");
            if (startServer)
            {
                server = ServerProcess.Start(port);
                if (server == null)
                {
                    Console.Error.WriteLine($"[player] can't start the GameServer stand-in on 127.0.0.1:{port}. " +
                        "Is one running? Then use --no-server, or --port with another port.");
                    return 1;
                }
                Console.WriteLine($"[player] GameServer stand-in listening on {server.BaseUri}");
                if (server.BaseUri.Port != StandIns.GameServer.DefaultPort)
                {
                    // The shipped settings name the default port: the game reads a copy that names this one.
                    string copy = Path.Combine(Directory.GetCurrentDirectory(), "StreamingAssets-" + server.BaseUri.Port);
                    CopyFolder(streamingAssets, copy);
                    StandIns.GameServer.WriteClientConfiguration(copy, server.BaseUri);
                    streamingAssets = copy;
                }
            }

            // The folders the Unity player knows: the project's Assets folder (dataPath), its StreamingAssets and
            // Resources folders, and a writable folder for this device's data.
            UnityPlayerLoop.Configure(new UnityPlayerOptions
            {
                DataPath = assets,
                StreamingAssetsPath = streamingAssets,
                PersistentDataPath = persistent,
                ResourcesPaths = { Path.Combine(assets, "Resources") },
            });
            Console.WriteLine($"[player] streamingAssetsPath {Application.streamingAssetsPath}");
            Console.WriteLine($"[player] persistentDataPath  {Application.persistentDataPath}");
            if (skipIntro) PlayerPrefs.SetInt("IntroComplete", 1);
            if (skipFtue) PlayerPrefs.SetInt("FTUEComplete", 1);

            int exitCode = 0;
            var input = new ConsoleInput();
            ConsoleCancelEventHandler onCancel = (s, e) => { e.Cancel = true; input.Post("/quit"); };
            Console.CancelKeyPress += onCancel;
            try
            {
                PlayerScenes.Register();
                SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine($"[player] frame {Time.frameCount}: scene {scene.name} loaded ({mode})");
                SceneManager.sceneUnloaded += scene => { if (!string.IsNullOrEmpty(scene.name)) Console.WriteLine($"[player] frame {Time.frameCount}: scene {scene.name} unloaded"); };
                SceneManager.LoadScene(editorTool ? PlayerScenes.EditorToolScene : PlayerScenes.FirstScene);
                exitCode = RunFrames(frames, input);
            }
            finally
            {
                Console.CancelKeyPress -= onCancel;
                bool quit = UnityPlayerLoop.QuitRequested;
                UnityPlayerLoop.Shutdown();
                server?.Stop();
                Console.WriteLine($"[player] stopped after {Time.frameCount} frames ({Time.realtimeSinceStartup:0.0} s)" +
                    (quit ? "" : " at the frame limit"));
            }
            return exitCode != 0 ? exitCode : UnityPlayerLoop.ExitCode;
        }

        /// <summary>Runs frames at Application.targetFrameRate (60 when unset), delivering typed lines between frames.</summary>
        static int RunFrames(int maxFrames, ConsoleInput input)
        {
            var clock = Stopwatch.StartNew();
            int frames = 0;
            while (!UnityPlayerLoop.QuitRequested && (maxFrames <= 0 || frames < maxFrames))
            {
                double start = clock.Elapsed.TotalSeconds;
                while (input.TryTake(out string line)) Deliver(line);
                UnityPlayerLoop.RunFrame();
                frames++;
                // The stub runs 60 frames a second when targetFrameRate is 0 or less. In Unity the
                // default is -1, which on desktop renders as fast as it can and on mobile
                // platforms runs at 30.
                int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                double wait = 1.0 / fps - (clock.Elapsed.TotalSeconds - start);
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            return 0;
        }

        static void Deliver(string line)
        {
            switch (line.Trim())
            {
                case "/quit":
                    Console.WriteLine("[player] closing the game");
                    Application.Quit();
                    return;
                case "/pause":
                    Console.WriteLine("[player] the app goes to background");
                    UnityPlayerLoop.SendApplicationFocus(false);
                    UnityPlayerLoop.SendApplicationPause(true);
                    return;
                case "/resume":
                    Console.WriteLine("[player] the app comes back");
                    UnityPlayerLoop.SendApplicationPause(false);
                    UnityPlayerLoop.SendApplicationFocus(true);
                    return;
            }
            if (line.Trim().Length == 0) return;
            AdminConsole.Type(line);
        }

        static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(Path.Combine(to, Path.GetRelativePath(from, dir)));
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
                File.Copy(file, Path.Combine(to, Path.GetRelativePath(from, file)), true);
        }

        static string FindRoot()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                    if (Directory.Exists(Path.Combine(dir.FullName, "src", "Assets"))) return dir.FullName;
            }
            return null;
        }
    }

    /// <summary>
    /// The GameServer stand-in as a child process (GameServer.dll, built beside the player): it prints the address it
    /// listens on, then its own messages, and stops when its standard input closes.
    /// </summary>
    sealed class ServerProcess
    {
        Process process;

        public Uri BaseUri { get; private set; }

        public static ServerProcess Start(int port)
        {
            string host = Environment.GetEnvironmentVariable("DOTNET_HOST_PATH");
            if (string.IsNullOrEmpty(host))
                host = Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet" ? Environment.ProcessPath : "dotnet";
            var start = new ProcessStartInfo(host) { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "GameServer.dll"), "--port", port.ToString(CultureInfo.InvariantCulture) })
                start.ArgumentList.Add(arg);
            var server = new ServerProcess { process = Process.Start(start) };
            string first = server.process.StandardOutput.ReadLine();
            const string listening = "GameServer listening on ";
            if (first == null || !first.StartsWith(listening))
            {
                server.Stop();
                return null;
            }
            server.BaseUri = new Uri(first.Substring(listening.Length));
            new Thread(() =>
            {
                string line;
                while ((line = server.process.StandardOutput.ReadLine()) != null) Console.WriteLine("[server] " + line);
            }) { IsBackground = true, Name = "server output" }.Start();
            return server;
        }

        public void Stop()
        {
            try { process.StandardInput.Close(); } catch (IOException) { }
            if (!process.WaitForExit(5000)) process.Kill(true);
        }
    }

    /// <summary>Lines read from standard input on a background thread, taken by the frame loop.</summary>
    sealed class ConsoleInput
    {
        readonly System.Collections.Concurrent.ConcurrentQueue<string> lines = new System.Collections.Concurrent.ConcurrentQueue<string>();

        public ConsoleInput()
        {
            var reader = new Thread(() =>
            {
                string line;
                try { while ((line = Console.In.ReadLine()) != null) lines.Enqueue(line); }
                catch (Exception) { }
            }) { IsBackground = true, Name = "stdin" };
            reader.Start();
        }

        public void Post(string line) { lines.Enqueue(line); }
        public bool TryTake(out string line) { return lines.TryDequeue(out line); }
    }
}
