/*
 * Supplies the local and UTC current time and raises DateTimeChanged for subscribers.
 */
using System;

namespace Turbine
{
	public interface IDateTimeProvider
	{
		DateTime Now { get; }

		DateTime UtcNow { get; }

		event EventHandler<EventArgs> DateTimeChanged;
	}
}
