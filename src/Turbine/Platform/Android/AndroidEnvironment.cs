namespace Turbine.Platform.Android
{
	using System;
	using Turbine.Android;
	using UnityEngine;

	/// <summary>
	/// Android's clocks, as the device reports them.
	/// </summary>
	public static class AndroidEnvironment
	{
		/// <summary>
		/// Gets the milliseconds since the device booted, counting deep sleep
		/// (<c>android.os.SystemClock.elapsedRealtime()</c>); other platforms give
		/// <see cref="Environment.TickCount64"/>.
		/// </summary>
		public static long TickCount
		{
			get
			{
				if (Application.platform != RuntimePlatform.Android)
				{
					return Environment.TickCount64;
				}

				return AndroidUtils.Invoke("AndroidEnvironment.TickCount", () =>
				{
					using (var systemClock = new AndroidJavaClass("android.os.SystemClock"))
					{
						return systemClock.CallStatic<long>("elapsedRealtime");
					}
				});
			}
		}
	}
}
