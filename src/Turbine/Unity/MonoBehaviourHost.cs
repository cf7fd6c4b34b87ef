using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

namespace Turbine.Unity
{
	/// <summary>
	/// A hidden <see cref="MonoBehaviour"/> on a game object that survives scene loads. It runs
	/// coroutines for code that is no component, runs actions queued from any thread on the Unity
	/// thread, and forwards Unity's update, pause and exit to plain events.
	/// </summary>
	public class MonoBehaviourHost : MonoBehaviour
	{
		private static MonoBehaviourHost instance;

		/// <summary>
		/// Gets the managed id of the thread that initialized the host (the Unity thread).
		/// </summary>
		public static int UnityThreadId { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the host exists.
		/// </summary>
		public static bool IsInitialized
		{
			get { return instance != null; }
		}

		/// <summary>
		/// Gets a value indicating whether the current thread is the Unity thread.
		/// </summary>
		public static bool IsUnityThread
		{
			get { return IsInitialized && Thread.CurrentThread.ManagedThreadId == UnityThreadId; }
		}

		/// <summary>
		/// Gets the host, creating it on first use; so the first use must be on the Unity thread.
		/// </summary>
		public static MonoBehaviourHost Instance
		{
			get
			{
				if (instance == null)
				{
					Initialize();
				}

				return instance;
			}
		}

		/// <summary>
		/// Creates the host's game object, unless it already exists.
		/// </summary>
		public static void Initialize()
		{
			if (instance != null)
			{
				return;
			}

			UnityThreadId = Thread.CurrentThread.ManagedThreadId;

			var gameObject = new GameObject(typeof(MonoBehaviourHost).Name);
			DontDestroyOnLoad(gameObject);
			instance = gameObject.AddComponent<MonoBehaviourHost>();
		}

		/// <summary>
		/// Destroys the host's game object; <see cref="Exiting"/> is raised when Unity destroys it.
		/// </summary>
		public static void Shutdown()
		{
			if (instance == null)
			{
				return;
			}

			var host = instance;
			instance = null;
			Destroy(host.gameObject);
		}

		private readonly Queue<Action> queuedActions = new Queue<Action>();
		private readonly Stopwatch timeSlice = new Stopwatch();

		/// <summary>
		/// Gets or sets how long, in milliseconds, queued actions may run in one frame. At least
		/// one queued action runs each frame; the rest wait for the next frame.
		/// </summary>
		public int TimeSliceMilliseconds { get; set; } = 10;

		/// <summary>
		/// Raised on every Unity update.
		/// </summary>
		public event EventHandler<EventArgs> Tick;

		/// <summary>
		/// Raised when the application is paused.
		/// </summary>
		public event EventHandler<EventArgs> Paused;

		/// <summary>
		/// Raised when the application resumes from a pause.
		/// </summary>
		public event EventHandler<EventArgs> Unpaused;

		/// <summary>
		/// Raised when Unity destroys the host.
		/// </summary>
		public event EventHandler<EventArgs> Exiting;

		/// <summary>
		/// Runs the action on the Unity thread: at once when called there, whatever
		/// <paramref name="invokeImmediatelyOnUnityThread"/> says, so work done there (an inventory
		/// update) reaches its listeners before the caller reads them; from another thread it is
		/// queued for the next update.
		/// </summary>
		public void InvokeOnMainThread(Action action, bool invokeImmediatelyOnUnityThread = true)
		{
			Guard.Argument.IsNotNull(action, "action");

			if (IsUnityThread)
			{
				action();
				return;
			}

			lock (queuedActions)
			{
				queuedActions.Enqueue(action);
			}
		}

		private void Update()
		{
			RunQueuedActions();

			Tick?.Invoke(this, EventArgs.Empty);
		}

		private void RunQueuedActions()
		{
			timeSlice.Restart();

			while (true)
			{
				Action action;
				lock (queuedActions)
				{
					if (queuedActions.Count == 0)
					{
						break;
					}

					action = queuedActions.Dequeue();
				}

				try
				{
					action();
				}
				catch (Exception exc)
				{
					UnityEngine.Debug.LogException(exc);
				}

				if (timeSlice.ElapsedMilliseconds >= TimeSliceMilliseconds)
				{
					break;
				}
			}
		}

		private void OnApplicationPause(bool pauseStatus)
		{
			if (pauseStatus)
			{
				Paused?.Invoke(this, EventArgs.Empty);
			}
			else
			{
				Unpaused?.Invoke(this, EventArgs.Empty);
			}
		}

		private void OnDestroy()
		{
			if (instance == this)
			{
				instance = null;
			}

			Exiting?.Invoke(this, EventArgs.Empty);
		}
	}
}
