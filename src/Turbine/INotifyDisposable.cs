/*
 * IDisposable that also raises a Disposed event for subscribers.
 */
using System;

namespace Turbine
{
	public interface INotifyDisposable : IDisposable
	{
		event EventHandler<EventArgs> Disposed;
	}
}
