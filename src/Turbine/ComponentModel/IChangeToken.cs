using System;

namespace Turbine.ComponentModel
{
	/// <summary>
	/// Raises <see cref="Changed"/> when what it watches changes; disposing it stops watching.
	/// </summary>
	public interface IChangeToken : IDisposable
	{
		event EventHandler<EventArgs> Changed;
	}
}
