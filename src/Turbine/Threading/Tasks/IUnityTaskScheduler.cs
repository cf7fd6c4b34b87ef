/*
 * Extends the task scheduler with a Unity-thread check, events for update, pause, unpause and
 * exit, and a way to start a coroutine from an enumerator factory.
 */
using System;
using System.Collections;

namespace Turbine.Threading.Tasks
{
	public interface IUnityTaskScheduler : ITaskScheduler
	{
		bool IsUnityThread { get; }

		event EventHandler<EventArgs> Update;

		event EventHandler<EventArgs> Paused;

		event EventHandler<EventArgs> Unpaused;

		event EventHandler<EventArgs> Exiting;

		UnityCoroutine StartCoroutine (Func<IEnumerator> generator);
	}
}
