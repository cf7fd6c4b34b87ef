/*
 * Contract for objects that raise a general Changed event with plain EventArgs.
 */
using System;

namespace Turbine.ComponentModel
{
	public interface INotifyChanged
	{
		event EventHandler<EventArgs> Changed;
	}
}
