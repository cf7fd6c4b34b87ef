using System;
using System.Threading;
using Turbine.Logging;
using Turbine.Unity;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;

namespace Turbine.IO.Android
{
    /// <summary>
    /// Provides utility methods for simplifying access from plugins.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The alternative of using <code>AnroidJNI</code> methods with
    /// <code>Application.RegisterLogCallback</code> is not an option as using
    /// <code>AndroidJNI.AttachCurrentThread()</code> from the background
    /// thread spawns a second Main thread breaking interaction with the
    /// Unity application.
    /// </para>
    /// <para>
    /// <c>AndroidUtils.Invoke</c> is based on Unity's <c>AndroidJavaRunnable</c>
    /// idea without the requirement of an interface implementation to work.
    /// </para>
    /// </remarks>
    public sealed class AndroidUtils
    {
        private static ILogger Log => LogManager.Current.GetLogger<AndroidUtils>();

        public AndroidUtils() { }

        public static void Invoke(string source, Action action)
        {
            Log.Trace("AndroidUtils.Invoke: {0}", source);
            // Attaching and detaching are skipped on the Unity thread, which is already attached;
            // detaching it would break later JNI calls there.
            var isUnity = MonoBehaviourHost.UnityThreadId == Thread.CurrentThread.ManagedThreadId;
            try
            {
                if (!isUnity)
                {
                    // Background threads must be attached before any JNI call and are detached in
                    // the finally block, even when the action throws.
                    AndroidJNI.AttachCurrentThread();
                }

                action.Invoke();
            }
            finally
            {
                if (!isUnity)
                {
                    AndroidJNI.DetachCurrentThread();
                }
            }
        }

        /// <summary>
        /// Same attach and detach rules as the Action overload, but returns the function's result;
        /// the detach still runs after the value is produced.
        /// </summary>
        public static T Invoke<T>(string source, Func<T> function)
        {
            Log.Trace("AndroidUtils.Invoke: {0}", source);
            var isUnity = MonoBehaviourHost.UnityThreadId == Thread.CurrentThread.ManagedThreadId;
            try
            {
                if (!isUnity)
                {
                    AndroidJNI.AttachCurrentThread();
                }

                return function.Invoke();
            }
            finally
            {
                if (!isUnity)
                {
                    AndroidJNI.DetachCurrentThread();
                }
            }
        }
    }
}
