/*
 * Runs a delegate for Java interop. Threads other than Unity's main thread are attached to the JNI
 * environment before the call and detached in a finally block, so the detach happens even when the
 * delegate throws. The generic overload also returns the delegate's result.
 */
namespace Turbine.Android
{
	using System;
	using System.Threading;
	using Turbine;
	using Turbine.Logging;
	using Turbine.Unity;

	public sealed class AndroidUtils
	{
		private static ILogger Log { get { return LogManager.Current.GetLogger<AndroidUtils>(); } }

		public static void Invoke(string source, Action action)
		{
			Log.Trace("AndroidUtils.Invoke: {0}", source);

			// The current managed thread ID is compared with MonoBehaviourHost.UnityThreadId, and
			// only a mismatch triggers attach and detach.
			bool mainThread = MonoBehaviourHost.UnityThreadId == Thread.CurrentThread.ManagedThreadId;

			try
			{
				if (!mainThread)
					UnityEngine.AndroidJNI.AttachCurrentThread();

				action();
			}
			finally
			{
				if (!mainThread)
					UnityEngine.AndroidJNI.DetachCurrentThread();
			}
		}

		public static T Invoke<T>(string source, Func<T> function)
		{
			Log.Trace("AndroidUtils.Invoke: {0}", source);

			bool mainThread = MonoBehaviourHost.UnityThreadId == Thread.CurrentThread.ManagedThreadId;

			try
			{
				if (!mainThread)
					UnityEngine.AndroidJNI.AttachCurrentThread();

				return function();
			}
			finally
			{
				if (!mainThread)
					UnityEngine.AndroidJNI.DetachCurrentThread();
			}
		}
	}
}
