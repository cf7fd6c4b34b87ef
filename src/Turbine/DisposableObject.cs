using System;

namespace Turbine
{
	/// <summary>
	/// Base for objects that release what they hold once. <see cref="Dispose"/> runs
	/// <see cref="OnDisposed"/> the first time only; members that must not run afterwards call
	/// <see cref="CheckDisposed"/>, which throws <see cref="ObjectDisposedException"/>.
	/// <see cref="Disposed"/> is raised once OnDisposed has run.
	/// </summary>
	public abstract class DisposableObject : INotifyDisposable
	{
		public bool IsDisposed { get; private set; }

		public event EventHandler<EventArgs> Disposed;

		public void Dispose()
		{
			if (IsDisposed)
			{
				return;
			}

			OnDisposed();
			IsDisposed = true;
			GC.SuppressFinalize(this);

			var disposed = Disposed;
			Disposed = null;
			disposed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Releases what this object holds. Overrides call the base last.
		/// </summary>
		protected virtual void OnDisposed()
		{
		}

		protected void CheckDisposed()
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
		}
	}
}
