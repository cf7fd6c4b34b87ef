using System;

namespace Turbine
{
	public static class Disposable
	{
		/// <summary>
		/// A shared disposable whose Dispose does nothing.
		/// </summary>
		public static readonly IDisposable Default = new EmptyDisposable();

		private sealed class EmptyDisposable : IDisposable
		{
			public void Dispose()
			{
			}
		}
	}
}
