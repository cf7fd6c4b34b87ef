/*
 * A change token that never fires. Handlers added to Changed are dropped, and Dispose does
 * nothing.
 */
using System;

namespace Turbine.ComponentModel
{
	public class ChangeToken : IChangeToken
	{
		public static readonly IChangeToken Never = new ChangeToken();

		private ChangeToken()
		{
		}

		public void Dispose()
		{
		}

		public event EventHandler<EventArgs> Changed { add { } remove { } }
	}
}
