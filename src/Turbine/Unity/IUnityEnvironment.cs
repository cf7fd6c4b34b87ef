/*
 * Exposes Unity's data paths, the editor, play and debug-build flags, the runtime platform and
 * network reachability.
 */
using UnityEngine;

namespace Turbine.Unity
{
	public interface IUnityEnvironment
	{
		string DataPath { get; }

		string PersistentDataPath { get; }

		string StreamingAssetsPath { get; }

		bool IsEditor { get; }

		bool IsPlaying { get; }

		bool IsDebugBuild { get; }

		RuntimePlatform Platform { get; }

		NetworkReachability NetworkReachability { get; }
	}
}
