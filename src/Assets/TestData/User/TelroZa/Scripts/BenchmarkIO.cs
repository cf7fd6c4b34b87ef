/*
 * Unity component that, on Start, builds a write benchmark and a read benchmark for every pairing
 * of file size and buffer size. It runs them all in sequence through Benchmark.Run, 50 iterations
 * each, and logs tables of the total times. One random buffer per buffer size is shared by every
 * benchmark that uses that size. Results come back in list order, write then read for each pair,
 * and the Then callback unpacks them into two grids indexed [file size, buffer size]. The report
 * is logged whole and then line by line with a ">> " prefix, and the application quits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Turbine.IO;
using Turbine.Threading.Deferrable;
using Turbine.Unity;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = System.Random;

namespace Assets.TestData.User.TelroZa.Scripts
{
	public class BenchmarkIO : MonoBehaviour
	{
		/// <summary>
		/// Sixteen sizes, doubling from 1 KB to 32 MB.
		/// </summary>
		private static int[] BufferSizes = new int[]{1024, 2048, 4096, 8192, 16384, 32768, 65536, 131072, 262144, 524288, 1048576, 2097152, 4194304, 8388608, 16777216, 33554432};
		/// <summary>
		/// Fourteen sizes, doubling from 16 KB to 128 MB.
		/// </summary>
		private static int[] FileSizes = new int[]{16384, 32768, 65536, 131072, 262144, 524288, 1048576, 2097152, 4194304, 8388608, 16777216, 33554432, 67108864, 134217728};
		private IDictionary<int, byte[]> buffers = new Dictionary<int, byte[]>();
		private const int Iterations = 50;

		private void Start()
		{
			// Called before any benchmark runs, because Benchmark.Run starts its coroutines on
			// MonoBehaviourHost.Instance.
			MonoBehaviourHost.Initialize();

			Debug.Log("Running benchmarks...");

			var benchmarks = new List<Benchmark>();

			var r = new Random((int)DateTime.Now.Ticks);
			
			for (var bs = 0; bs < BufferSizes.Length; bs++)
			{
				var bufferSize = BufferSizes[bs];

				var buffer = new byte[bufferSize];

				r.NextBytes(buffer);

				// Each buffer's length equals its key, so a benchmark never writes or reads past
				// the end of the buffer it is given.
				buffers[bufferSize] = buffer;
			}

			// This adds 14 × 16 pairs × 2 = 448 benchmarks, each running Iterations times.
			for (var fs = 0; fs < FileSizes.Length; fs++)
			{
				for (var bs = 0; bs < BufferSizes.Length; bs++)
				{
					benchmarks.Add(new WriteFileBenchmark(FileSizes[fs], BufferSizes[bs], buffers[BufferSizes[bs]]));
					benchmarks.Add(new ReadFileBenchmark(FileSizes[fs], BufferSizes[bs], buffers[BufferSizes[bs]]));
				}
			}

			Benchmark.Run(benchmarks, Iterations)
					 .Then(
						 results => {
									  var writeResults = new TimeSpan[FileSizes.Length, BufferSizes.Length];
									  var readResults = new TimeSpan[FileSizes.Length, BufferSizes.Length];

									  // ri advances twice per pair, matching the write-then-read
									  // order used when the list was built. For example, fs = 1
									  // and bs = 0 take results[32] and results[33].
									  var ri = 0;

									  for (var fs = 0; fs < FileSizes.Length; fs++)
									  {
										  for (var bs = 0; bs < BufferSizes.Length; bs++)
										  {
											  writeResults[fs, bs] = results[ri++];
											  readResults[fs, bs] = results[ri++];
										  }
									  }

									  var stringBuilder = new StringBuilder();

									  stringBuilder.AppendLine("Write Performance");

									  WriteResults(stringBuilder, writeResults);

									  stringBuilder.AppendLine();

									  stringBuilder.AppendLine("Read Performance");

									  WriteResults(stringBuilder, readResults);

									  stringBuilder.AppendLine();
									  stringBuilder.AppendLine();

									  var resultsText = stringBuilder.ToString();

									  Debug.Log(stringBuilder);

									  var lines = resultsText.Split('\n');

									  foreach (var line in lines)
									  {
										  Debug.Log(">> " + line);
									  }

									  Debug.LogError("Done");

									  Application.Quit();
								  }
					 )
					 .Catch(
						 exc => { Debug.LogError(string.Format("Error running benchmarks: {0}", exc)); }
					 );;
		}

		/// <summary>
		/// Every column is 10 characters wide: a space, a value right-aligned in 7, and " |". This
		/// matches the 10-character header cell and the dash separators. Rows are file sizes,
		/// columns are buffer sizes, and cells are total seconds.
		/// </summary>
		private static void WriteResults(StringBuilder stringBuilder, TimeSpan[,] times)
		{
			stringBuilder.Append("         |");

			for (var bs = 0; bs < BufferSizes.Length; bs++)
			{
				stringBuilder.AppendFormat(" {0,7} |", Benchmark.FormatSize(BufferSizes[bs]));
			}

			stringBuilder.AppendLine();

			stringBuilder.Append("---------+");

			for (var bs = 0; bs < BufferSizes.Length; bs++)
			{
				stringBuilder.AppendFormat("---------+", Benchmark.FormatSize(BufferSizes[bs]));
			}

			stringBuilder.AppendLine();

			for (var fs = 0; fs < FileSizes.Length; fs++)
			{
				stringBuilder.AppendFormat(" {0,7} |", Benchmark.FormatSize(FileSizes[fs]));

				for (var bs = 0; bs < BufferSizes.Length; bs++)
				{
					stringBuilder.AppendFormat(" {0,7} |", Benchmark.FormatTimeSpan(times[fs, bs]));
				}

				stringBuilder.AppendLine();
			}

			stringBuilder.Append("---------'");

			for (var bs = 0; bs < BufferSizes.Length; bs++)
			{
				stringBuilder.AppendFormat("---------'", Benchmark.FormatSize(BufferSizes[bs]));
			}

			stringBuilder.AppendLine();
		}

		/// <summary>
		/// Each iteration creates a new file named by target size and iteration number and writes
		/// TargetSize bytes to it in BufferSize chunks. Setup empties the directory once per Run,
		/// so a run of 50 iterations leaves 50 files.
		/// </summary>
		public class WriteFileBenchmark : Benchmark
		{
			private string testPath = PathUtils.Combine(Application.persistentDataPath, "WriteFileBenchmark");
			private byte[] buffer;

			public WriteFileBenchmark(int targetSize, int bufferSize, byte[] buffer)
			{
				TargetSize = targetSize;
				BufferSize = bufferSize;

				this.buffer = buffer;
			}

			public int TargetSize { get; set; }

			public int BufferSize { get; set; }

			protected override void Setup()
			{
				base.Setup();

				// Runs in Setup, before RunCoroutine starts the stopwatch, so clearing the
				// directory is not included in the timing.
				DirectoryUtils.EnsureCleanDirectory(testPath);

				Debug.Log(string.Format("Write {0} bytes, buffer: {1} bytes", TargetSize, BufferSize));
			}

			protected override IPromise OnRun(int iteration)
			{
				var path = PathUtils.Combine(testPath, string.Format("WriteFile.{0}.{1}.bin", TargetSize, iteration));

				var offset = 0;
				
				using (var stream = File.OpenWrite(path))
				{
					while (offset < TargetSize)
					{
						// When the buffer is larger than the file, for example 32 KB against 16
						// KB, this is a single write of 16 KB.
						var length = Math.Min(BufferSize, TargetSize - offset);

						stream.Write(buffer, 0, length);
						
						offset += length;
					}
				}

				// All of the I/O has finished before this already-succeeded promise is returned.
				return Promise.Success;
			}
		}

		/// <summary>
		/// Every iteration reads the same file of TargetSize bytes in BufferSize chunks into the
		/// shared buffer and discards the contents.
		/// </summary>
		public class ReadFileBenchmark : Benchmark
		{
			private string testPath = PathUtils.Combine(Application.persistentDataPath, "ReadFileBenchmark");
			private byte[] buffer;

			public ReadFileBenchmark(int targetSize, int bufferSize, byte[] buffer)
			{
				TargetSize = targetSize;
				BufferSize = bufferSize;
				this.buffer = buffer;
			}

			public int TargetSize { get; set; }

			public int BufferSize { get; set; }

			protected override void Setup()
			{
				DirectoryUtils.EnsureCleanDirectory(testPath);

				var path = PathUtils.Combine(testPath, string.Format("ReadFile.{0}.bin", TargetSize));

				// The file is created in Setup, before the stopwatch starts, so its creation is
				// not timed.
				CreateFile(path, TargetSize);

				Debug.Log(string.Format("Read {0} bytes, buffer: {1} bytes", TargetSize, BufferSize));
			}

			protected override IPromise OnRun(int iteration)
			{
				var path = PathUtils.Combine(testPath, string.Format("ReadFile.{0}.bin", TargetSize));

				var offset = 0;

				using (var stream = File.OpenRead(path))
				{
					// The largest file here is 128 MB, which fits in an int.
					var size = (int)stream.Length;

					while (offset < size)
					{
						var length = Math.Min(BufferSize, size - offset);

						stream.Read(buffer, 0, length);

						offset += length;
					}
				}

				return Promise.Success;
			}
		}
	}
}
