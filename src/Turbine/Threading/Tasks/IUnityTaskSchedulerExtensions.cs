using System.Collections;

namespace Turbine.Threading.Tasks
{
    /// <summary>
    /// Provides extensions for <see cref="IUnityTaskScheduler"/>.
    /// </summary>
    public static class IUnityTaskSchedulerExtensions
    {
        /// <summary>
        /// Runs the specified enumerable on Unity's main thread as a Coroutine.
        /// </summary>
        /// <param name="unityTaskScheduler">The task scheduler to use to start the coroutine.</param>
        /// <param name="enumerable">Enumerable to run in a coroutine.</param>
        public static UnityCoroutine StartCoroutine(this IUnityTaskScheduler unityTaskScheduler, IEnumerable enumerable)
        {
            Guard.Argument.IsNotNull(unityTaskScheduler, "unityTaskScheduler");
            Guard.Argument.IsNotNull(enumerable, "enumerable");

            // Wrapping in a generator defers GetEnumerator until the coroutine starts, so each
            // start enumerates the sequence afresh.
            return unityTaskScheduler.StartCoroutine(() => enumerable.GetEnumerator());
        }

    }
}
