/*
 * Holds action queues by name, each added with a time constraint, and lets them be listed, looked
 * up and removed.
 */
using System;
using System.Collections.Generic;

namespace Turbine.Threading
{
	public interface IUpdateQueueProvider
	{
		IEnumerable<string> QueueNames { get; }

		IActionQueue this [string queueName] { get; }

		void AddQueue (string queueName, IActionQueue queue, TimeSpan timeConstraint);

		bool RemoveQueue (string queueName);
	}
}
