using System;

namespace Turbine
{
	/// <summary>
	/// The system clock.
	/// </summary>
	public class DateTimeProvider : IDateTimeProvider
	{
		public static readonly DateTimeProvider Default = new DateTimeProvider();

		public DateTime Now => DateTime.Now;

		public DateTime UtcNow => DateTime.UtcNow;

		/// <summary>
		/// The system clock is never set from here, so this is not raised.
		/// </summary>
		public event EventHandler<EventArgs> DateTimeChanged { add { } remove { } }
	}
}
