/*
 * Declares a scheduler that accepts parameterless actions to queue.
 */
namespace Turbine.Threading.Tasks {
		using System;

		public interface ITaskScheduler {
				void QueueTask( Action action );
		}
}
