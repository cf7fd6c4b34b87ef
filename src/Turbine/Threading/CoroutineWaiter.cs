namespace Turbine.Threading
{
	using System;
	using System.Collections;

	/// <summary>
	/// Provides a mechanism for waiting on coroutine to complete.
	/// </summary>
	public class CoroutineWaiter
	{
		EventHandler<EventArgs> completed;
		EventHandler<EventArgs> failed;

		/// <summary>
		/// Gets a value indicating whether the coroutine is running.
		/// </summary>
		public bool IsRunning {
			get;
			private set;
		}

		/// <summary>
		/// Gets a value indicating whether the coroutine is complete.
		/// </summary>
		public bool IsComplete {
			get;
			private set;
		}

		/// <summary>
		/// Gets the exception that caused the coroutine to fail.
		/// </summary>
		public Exception Exception {
			get;
			private set;
		}

		/// <summary>
		/// Occurs when the coroutine has completed.
		/// </summary>
		public event EventHandler<EventArgs> Completed {
			add {
				completed += value;
			}
			remove {
				completed -= value;
			}
		}

		/// <summary>
		/// Raises the <see cref="Completed"/> event.
		/// </summary>
		/// <param name="e">Event arguments passed; this will be <see cref="EventArgs.Empty"/> but is included as a part of .NET best practice.</param>
		protected virtual void OnCompleted(EventArgs e) {
			if (completed != null) {
				completed(this, e);
			}
		}

		/// <summary>
		/// Occurs the coroutine fails to complete.
		/// </summary>
		public event EventHandler<EventArgs> Failed {
			add {
				failed += value;
			}
			remove {
				failed -= value;
			}
		}

		/// <summary>
		/// Raises the <see cref="Failed"/> event.
		/// </summary>
		/// <param name="e">Event arguments passed; this will be <see cref="EventArgs.Empty"/> but is included as a part of .NET best practice.</param>
		protected virtual void OnFailed(EventArgs e) {
			if (failed != null) {
				failed(this, e);
			}
		}

		/// <summary>
		/// Creates a new instance of the <see cref="CoroutineWaiter"/> class.
		/// </summary>
		public CoroutineWaiter() {
			IsRunning = false;
			IsComplete = false;
			Exception = null;
		}

		/// <summary>
		/// Marks the coroutine as complete.
		/// </summary>
		public void Complete() {
			// Completion is reported once. Repeated calls do nothing until Wait resets the flag.
			if (IsComplete) {
				return;
			}

			IsComplete = true;
			OnCompleted(EventArgs.Empty);
		}

		/// <summary>
		/// Marks the coroutine as failed.
		/// </summary>
		/// <param name="exception">Exception that caused the failure.</param>
		public void Fail(Exception exception) {
			// Failed is raised on every call, and each call replaces the stored exception.
			Exception = exception;
			OnFailed(EventArgs.Empty);
		}

		/// <summary>
		/// Waits for the coroutine to complete and periodically recieves events.
		/// </summary>
		/// <returns>Enumerable to hook into Unity coroutine loop.</returns>
		public IEnumerator Wait() {
			// Only one Wait may be active at a time.
			Guard.State.IsTrue(!IsRunning, "Coroutine waiter is already running.");
			IsRunning = true;

			while (!IsComplete) {
				yield return null;
				// The exception is checked after each frame, so it is rethrown inside the
				// coroutine, at most one frame after Fail.
				if (Exception != null) {
					throw Exception;
				}
			}

			// The state is reset after completion so the same waiter can be waited on again. These
			// resets are skipped when Wait throws.
			IsRunning = false;
			IsComplete = false;
			Exception = null;
		}
	}
}
