/*
 * Downloads image bytes for activity artwork, keeps the download promises per URL, and turns the
 * bytes into Unity textures, picking a platform texture format for raw data.
 * BeginLoadingTextureFromUrl gets its bytes through the shared promise cache, whose factory
 * LoadTextFromUrlPromiseFactory sends a GET (through TextureWebCache when that is set). It then
 * decodes on the Unity task scheduler: PNG data through LoadImage, anything else as raw pixels of
 * the given size and format. Reset empties the promise cache, and BeginGarbageCleanup runs
 * Resources.UnloadUnusedAssets in a coroutine, folding requests made during a run into one
 * follow-up run.
 */
using System;
using System.Collections;
using Turbine;
using Turbine.IO;
using Turbine.Logging;
using Turbine.Net;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Deferrable.Collections;
using Turbine.Threading.Tasks;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;

namespace Assets.Scripts.UI.Activities
{
	public static class ActivityUtils
	{
		/// <summary>
		/// Compared against the first bytes of downloaded data to tell encoded PNG files from raw
		/// pixel data.
		/// </summary>
		private static readonly byte[] PngHeader = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

		/// <summary>
		/// Dimensions callers pass for raw decoding; PNG data ignores them because LoadImage sizes
		/// the texture itself.
		/// </summary>
		public const ushort SplashScreenWidth = 512;
		public const ushort SplashScreenHeight = 512;
		public const ushort IconWidth = 256;
		public const ushort IconHeight = 256;
		public const ushort SplashSubjectWidth = 256;
		public const ushort SplashSubjectHeight = 256;

		/// <summary>
		/// Filled on first use by the format getters below and kept for the rest of the process.
		/// </summary>
		private static TextureFormat? transparentTextureFormat;
		private static TextureFormat? solidTextureFormat;
		/// <summary>
		/// Holds download promises keyed by URL; only Reset empties it.
		/// </summary>
		private static IPromiseCache<string, byte[]> textureLoadCache = new ThreadSafePromiseCache<string, byte[]>();
		private static bool BeginsWithPngHeader(byte[] bytesToCheckForHeader)
		{
			if (bytesToCheckForHeader.Length < PngHeader.Length)
			{
				return false;
			}

			for (int i = 0; i < PngHeader.Length; i++)
			{
				if (bytesToCheckForHeader[i] != PngHeader[i])
				{
					return false;
				}
			}
			return true;
		}

		public static WebCache TextureWebCache { get; set; }

		public static TextureFormat GetTransparentTextureFormat()
		{
			TextureFormat realFormat;

			// Example: on Android the first call stores ETC2_RGBA8, on iPhone PVRTC_RGBA4,
			// elsewhere RGBA32, and later calls return the stored value without checking the
			// platform again.
			if (!transparentTextureFormat.HasValue)
			{
				switch (Application.platform)
				{
					case RuntimePlatform.Android:
						realFormat = TextureFormat.ETC2_RGBA8;
						break;
					case RuntimePlatform.IPhonePlayer:
						realFormat = TextureFormat.PVRTC_RGBA4;
						break;
					default:
						realFormat = TextureFormat.RGBA32;
                        break;
				}

				transparentTextureFormat = realFormat;
			}

			return transparentTextureFormat.Value;
		}

		public static TextureFormat GetSolidTextureFormat()
		{
			TextureFormat realFormat;

			// Same caching scheme as the transparent format, except that Android gets ETC_RGB4,
			// which has no alpha channel.
			if (!solidTextureFormat.HasValue)
			{
				switch (Application.platform)
				{
					case RuntimePlatform.Android:
						realFormat = TextureFormat.ETC_RGB4;
						break;
					case RuntimePlatform.IPhonePlayer:
						realFormat = TextureFormat.PVRTC_RGBA4;
						break;
					default:
						realFormat = TextureFormat.RGBA32;
                        break;
				}

				solidTextureFormat = realFormat;
			}

			return solidTextureFormat.Value;
		}

		public static void Reset()
		{
			textureLoadCache.Clear();
		}

		private static IPromise<byte[]> LoadTextFromUrlPromiseFactory(string url, ILogger logger, TimeSpan? timeoutTimeSpan = null)
		{
			return Deferred.StartWaitFor(() =>
			{
				var requestFactory = ServiceProvider.Current.GetRequiredService<IWebRequestFactory>();
				IWebRequest request = requestFactory.Create(url);
				request.Method = "GET";
				// Without a caller timeout the request waits up to 35 seconds.
				request.Timeout = timeoutTimeSpan.HasValue ? timeoutTimeSpan.Value : TimeSpan.FromSeconds(35);

				if (TextureWebCache != null)
				{
					request = request.WithCache(TextureWebCache);
				}

				return request.GetResponseStreamDeferred();
			}).Then(stream =>
			{
				// The whole response is held in memory, and these bytes become the result of the
				// promise kept for the URL.
				var readBytes = stream.ReadToEnd();
				logger.Trace("Finished texture data fetch for [{0}]. Data size: [{1}] bytes", url, readBytes.Length);
				return readBytes;
			});
		}

		public static IPromise<Texture2D> BeginLoadingTextureFromUrl(string url, ushort width, ushort height, TextureFormat format, TimeSpan? timeoutTimeSpan = null)
		{
			var logger = LogManager.Current.GetLogger(typeof(ActivityUtils));
			var taskScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

			logger.Trace("Beginning texture fetch from [{0}]", url);
			// Looks up the URL in the shared cache, handing it the factory that would start a
			// fresh download.
			var loadFromUrlCachePromise = textureLoadCache.Get(url, () => LoadTextFromUrlPromiseFactory(url, logger, timeoutTimeSpan), true);
			// Texture creation runs as a continuation on the Unity task scheduler rather than on
			// whatever completed the download.
			return loadFromUrlCachePromise.Then(taskScheduler, streamBytes =>
			{
				logger.Trace("Beginning texture load for data from [{0}]", url);
				Texture2D texture;
				if (BeginsWithPngHeader(streamBytes))
				{
					texture = new Texture2D(0, 0, TextureFormat.ARGB32, false);
					texture.LoadImage(streamBytes);
				}
				else
				{
					// Raw data must match what width by height needs in the given format, for
					// example 256 by 256 in RGBA32 is 262,144 bytes.
					texture = new Texture2D(width, height, format, false);
					texture.LoadRawTextureData(streamBytes);
					texture.Apply();
				}

				logger.Trace("Finished texture load for data from [{0}]", url);
				return texture;
			}).Catch(exc =>
			{
				logger.Error("Failed to load texture data from [{0}]", url);
				throw exc;
			});
		}

		/// <summary>
		/// cleanupRunning marks a coroutine in flight, and cleanupScheduled records that another
		/// cleanup was asked for meanwhile, so any number of extra calls during a run lead to one
		/// follow-up run.
		/// </summary>
		private static bool cleanupRunning = false;
		private static bool cleanupScheduled = false;

		public static void BeginGarbageCleanup()
		{
			if (cleanupRunning)
			{
				cleanupScheduled = true;
				return;
			}

			cleanupRunning = true;
			ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>().StartCoroutine(GarbageCleanupCoroutine());
		}

		private static IEnumerable GarbageCleanupCoroutine()
		{
			// Skips one frame before the unload begins; the unload itself is awaited before the
			// running flag is cleared.
			yield return null;
			yield return UnityEngine.Resources.UnloadUnusedAssets();
			cleanupRunning = false;

			// A request that arrived during the run starts exactly one more cleanup.
			if (cleanupScheduled)
			{
				cleanupScheduled = false;
				BeginGarbageCleanup();
			}
		}

	}

}
