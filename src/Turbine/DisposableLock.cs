using System;
using System.Threading;

namespace Turbine
{
	/// <summary>
	/// Holds the monitor of an object from construction until disposed.
	/// </summary>
	public sealed class DisposableLock : IDisposable
	{
		private object lockObject;

		public DisposableLock(object lockObject)
		{
			Guard.Argument.IsNotNull(lockObject, nameof(lockObject));
			Monitor.Enter(lockObject);
			this.lockObject = lockObject;
		}

		public void Dispose()
		{
			var held = Interlocked.Exchange(ref lockObject, null);
			if (held != null)
			{
				Monitor.Exit(held);
			}
		}
	}
}
