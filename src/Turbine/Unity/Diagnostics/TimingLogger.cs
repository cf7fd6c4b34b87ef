using System.Diagnostics;
using UnityEngine;
using UnityEngine.Profiling;

namespace Turbine.Unity.Diagnostics
{
    public class TimingLogger
    {
        protected static Stopwatch s_stopwatch = new Stopwatch();

        /// <summary>
        /// Initializes the timing logger.
        /// </summary>
        public static void Initialize()
        {
            // Replaces the field rather than restarting it, so elapsed time restarts at zero;
            // before the first call the field holds a stopwatch that was never started, so Log
            // reports 0 ms.
            s_stopwatch = Stopwatch.StartNew();

            Log("Stopwatch started");
        }

        /// <summary>
        /// Will log a message with timestamps.
        /// </summary>
        /// <param name="str">Message to log.</param>
        public static void Log(string str)
        {
            // Fixed tab-separated column order: ms, frame, Mono heap, Mono used, total allocated,
            // total reserved, unused reserved, message. Keep it stable for anything parsing these
            // lines.
            System.Console.WriteLine(
                    "{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}",
                    s_stopwatch.ElapsedMilliseconds,
                    Time.frameCount,
                    Profiler.GetMonoHeapSize(),
                    Profiler.GetMonoUsedSize(),
                    Profiler.GetTotalAllocatedMemory(),
                    Profiler.GetTotalReservedMemory(),
                    Profiler.GetTotalUnusedReservedMemory(),
                    str);
        }

        /// <summary>
        /// Will log formatted arguments with timestamps like the regular Log function.
        /// </summary>
        /// <param name="format">Format to log.</param>
        /// <param name="arguments">Arguments formatted in to the log.</param>
        public static void Log(string format, params object[] arguments)
        {
            // Braces in format must be escaped as {{ }}, or string.Format throws FormatException.
            Log(string.Format(format, arguments));
        }
    }
}
