namespace Turbine.Threading
{
	using System;
	using System.Collections;
	using Turbine.Unity;

	/// <summary>
	/// Waits on and monitor a child coroutine. 
	/// </summary>
	public class CoroutineMonitor
	{
		/// <summary>
		/// Gets the enumerator.
		/// </summary>
		public IEnumerator Enumerator {
			get;
			private set;
		}

		/// <summary>
		/// Gets a value indicating whether instance is running.
		/// </summary>
		public bool IsRunning {
			get;
			private set;
		}

		/// <summary>
		/// Occurs when monitor starts.
		/// </summary>
		public event EventHandler<EventArgs> Started;

		/// <summary>
		/// Occurs when monitor is complete.
		/// </summary>
		public event EventHandler<EventArgs> Completed;

		/// <summary>
		/// Waits on and monitors a coroutine enumerator.
		/// </summary>
		/// <param name="enumerator">Coroutine enumerator to monitor.</param>
		public CoroutineMonitor(IEnumerator enumerator) {
			Guard.Argument.IsNotNull(enumerator, "enumerator");
			Enumerator = enumerator;
		}

		/// <summary>
		/// Invokes any registered the Started event of an instance.
		/// </summary>
		/// <param name="args">Event arguments.</param>
		protected virtual void OnStarted(EventArgs args) {
			if (Started != null) {
				Started(this, args);
			}
		}

		/// <summary>
		/// Invokes any registered the Completed event of an instance.
		/// </summary>
		/// <param name="args">Event arguments.</param>
		protected virtual void OnCompleted(EventArgs args) {
			if (Completed != null) {
				Completed(this, args);
			}
		}

		/// <summary>
		/// Waits for the coroutine to complete and periodically recieves events. 
		/// </summary>
		/// <returns>Enumerable to hook into UnityEngine coroutine loop.</returns>
		public IEnumerator Wait() {
			// Started is raised before the child coroutine is scheduled, and IsRunning is already
			// true when handlers run.
			IsRunning = true;
			OnStarted(EventArgs.Empty);

			try {
				// The child coroutine runs on the shared MonoBehaviourHost, and this enumerator
				// resumes once it finishes.
				yield return MonoBehaviourHost.Instance.StartCoroutine(Enumerator);
			} finally {
				// The finally block raises Completed even when this enumerator is disposed early,
				// so Completed does not mean the child succeeded.
				OnCompleted(EventArgs.Empty);
				IsRunning = false;
			}
		}
	}
}
