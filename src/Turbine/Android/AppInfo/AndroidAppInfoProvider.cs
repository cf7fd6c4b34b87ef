/*
 * Reads device and app details on Android from one Java object of class
 * com.turbine.appinfo.AppInfoProvider, which the constructor creates. Each property getter calls
 * the Java method of the same name through AndroidUtils.Invoke, so reads work from background
 * threads too. Nothing is cached: every read makes a new Java call.
 */
namespace Turbine.Android.AppInfo
{
	using Turbine;
	using UnityEngine;

	public class AndroidAppInfoProvider
	{
		/// <summary>
		/// Built during type initialization; the constructor stays public, and every other instance
		/// creates its own Java object.
		/// </summary>
		public static AndroidAppInfoProvider Instance { get; } = new AndroidAppInfoProvider();

		/// <summary>
		/// Assigned inside the constructor's Invoke lambda and read by every getter.
		/// </summary>
		private AndroidJavaObject javaRsaKeyProvider;

		public AndroidAppInfoProvider()
		{
			AndroidUtils.Invoke("AndroidRsaKeyProvider.ctor", () => javaRsaKeyProvider = new AndroidJavaObject("com.turbine.appinfo.AppInfoProvider"));
		}

		public string BundleID
		{
			get
			{
				return AndroidUtils.Invoke("AppInfoProvider.GetBundleID", () =>
					javaRsaKeyProvider.Call<string>("GetBundleID"));
			}
		}

		public string PreferredLocale
		{
			get
			{
				return AndroidUtils.Invoke("AppInfoProvider.GetPreferredLocale", () =>
					javaRsaKeyProvider.Call<string>("GetPreferredLocale"));
			}
		}

		public string PreferredLanguage
		{
			get
			{
				return AndroidUtils.Invoke("AppInfoProvider.GetPreferredLanguage", () =>
					javaRsaKeyProvider.Call<string>("GetPreferredLanguage"));
			}
		}

		/// <summary>
		/// The Call type argument has to match the Java method's return type.
		/// </summary>
		public int DeviceVolume
		{
			get
			{
				return AndroidUtils.Invoke("AppInfoProvider.GetDeviceVolume", () =>
					javaRsaKeyProvider.Call<int>("GetDeviceVolume"));
			}
		}

		public float DeviceBattery
		{
			get
			{
				return AndroidUtils.Invoke("AppInfoProvider.GetDeviceBattery", () =>
					javaRsaKeyProvider.Call<float>("GetDeviceBattery"));
			}
		}

		public string DeviceName
		{
			get
			{
				return AndroidUtils.Invoke("AppInfoProvider.GetDeviceName", () =>
					javaRsaKeyProvider.Call<string>("GetDeviceName"));
			}
		}

		public int APIVersion
		{
			get
			{
				return AndroidUtils.Invoke("AppInfoProvider.GetAPIVersion", () =>
					javaRsaKeyProvider.Call<int>("GetAPIVersion"));
			}
		}
	}
}
