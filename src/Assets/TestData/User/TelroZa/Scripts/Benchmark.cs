/*
 * Subclasses supply one iteration of work as a promise through OnRun. The instance Run calls Setup
 * and then starts a coroutine on MonoBehaviourHost.Instance that runs the iterations one after
 * another, checking once per frame until each promise settles. It resolves with the stopwatch time
 * across all iterations. The static Run chains several benchmarks the same way and resolves with
 * one TimeSpan per benchmark, in input order. Static helpers write random-filled files and format
 * times and sizes for reports.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Turbine.Threading.Deferrable;
using Turbine.Unity;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = System.Random;

namespace Assets.TestData.User.TelroZa.Scripts
{
	public abstract class Benchmark
	{
		public const int Kb = 1024;
		public const int Mb = 1048576;

		/// <summary>
		/// One megabyte of random bytes shared by every CreateFile call, so a file larger than 1 MB
		/// repeats the same block.
		/// </summary>
		private static byte[] createFileBuffer = CreateFileWriteBuffer();

		private Stopwatch runStopwatch = new Stopwatch();

		protected virtual void Setup()
		{
		}

		public static IPromise<IList<TimeSpan>> Run(IEnumerable<Benchmark> benchmarks, int iterations)
		{
			var deferred = new Deferred<IList<TimeSpan>>();

			MonoBehaviourHost.Instance.StartCoroutine(
				RunBenchmarksCoroutine(
					deferred,
					benchmarks,
					iterations
				)
			);

			return deferred.Promise;
		}

		private static IEnumerator RunBenchmarksCoroutine(Deferred<IList<TimeSpan>> deferred, IEnumerable<Benchmark> benchmarks, int iterations)
		{
			var times = new List<TimeSpan>();

			foreach (var benchmark in benchmarks)
			{
				var done = false;

				benchmark.Run(iterations)
						 .Always(
							 (result, exc) => {

													// The result is added even when the promise failed,
													// so the list keeps exactly one entry per benchmark
													// in input order.
													done = true;

													times.Add(result);
												}
						 );

				while (!done)
					yield return null;
			}

			deferred.Succeed(times);
		}

		protected abstract IPromise OnRun(int iteration);

		public IPromise<TimeSpan> Run(int iterations)
		{
			Setup();

			var deferred = new Deferred<TimeSpan>();

			MonoBehaviourHost.Instance.StartCoroutine(
				RunCoroutine(
					deferred,
					iterations
				)
			);

			return deferred.Promise;
		}
		
		private IEnumerator RunCoroutine(Deferred<TimeSpan> deferred, int iterations)
		{
			// Reset before Start so a benchmark instance that is run again starts timing from
			// zero.
			runStopwatch.Reset();
			runStopwatch.Start();

			for (var i = 0; i < iterations; i++)
			{
				var done = false;

				OnRun(i)
					.Always(
						exc => {

								done = true;
								
								if (exc != null) 
									Debug.LogError(string.Format("Error running benchmark: {0}", exc));
							  }
					);

				// Yielding null resumes on a later frame, so the elapsed time includes these frame
				// waits between iterations.
				while (!done)
					yield return null;
			}

			deferred.Succeed(runStopwatch.Elapsed);
		}

		private static byte[] CreateFileWriteBuffer()
		{
			var random = new Random((int)DateTime.Now.Ticks);

			var result = new byte[Mb];

			random.NextBytes(result);

			return result;
		}

		public static void CreateFile(string path, int size)
		{
			using (var stream = File.OpenWrite(path))
			{
				var offset = 0;

				while (offset < size)
				{
					// For a 2.5 MB file this writes 1 MB, 1 MB, then 0.5 MB.
					var length = Math.Min(createFileBuffer.Length, size - offset);

					stream.Write(createFileBuffer, 0, length);

					offset += length;
				}
			}
		}

		public static string FormatTimeSpan(TimeSpan timespan)
		{
			// Seconds with three decimals, for example 1.5 s becomes "1.500".
			return string.Format("{0:0.000}", timespan.TotalSeconds);
		}

		public static string FormatSize(int size)
		{
			// Integer division truncates, so 1536 bytes shows as "1 KB".
			if (size >= Mb)
				return string.Format("{0} MB", size / Mb);
			if (size >= Kb)
				return string.Format("{0} KB", size / Kb);
			return string.Format("{0} bytes", size);
		}
	}
}
