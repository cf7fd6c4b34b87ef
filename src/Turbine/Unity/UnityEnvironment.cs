using System;
using Turbine.Threading.Tasks;
using UnityEngine;

namespace Turbine.Unity
{
	/// <summary>
	/// The <see cref="IUnityEnvironment"/> that reads Unity's <see cref="Application"/> state.
	/// </summary>
	public class UnityEnvironment : IUnityEnvironment
	{
		/// <summary>
		/// Gets or sets the function that returns the current environment.
		/// </summary>
		public static Func<IUnityEnvironment> Locator { get; set; }

		/// <summary>
		/// Gets the current environment, or <c>null</c> if none is set.
		/// </summary>
		public static IUnityEnvironment Current => Locator?.Invoke();

		/// <summary>
		/// Gets or sets the task scheduler of the game that owns this environment.
		/// </summary>
		public IUnityTaskScheduler UnityTaskScheduler { get; set; }

		public string DataPath => Application.dataPath;

		public string PersistentDataPath => Application.persistentDataPath;

		public string StreamingAssetsPath => Application.streamingAssetsPath;

		public bool IsEditor => Application.isEditor;

		public bool IsPlaying => Application.isPlaying;

		public bool IsDebugBuild => UnityEngine.Debug.isDebugBuild;

		public RuntimePlatform Platform => Application.platform;

		public NetworkReachability NetworkReachability => Application.internetReachability;
	}
}
