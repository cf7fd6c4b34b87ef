/*
 * Contract for objects that raise a ValueChanged event with plain EventArgs.
 */
using System;

namespace Turbine.ComponentModel
{
	public interface INotifyValueChanged
	{
		event EventHandler<EventArgs> ValueChanged;
	}
}
