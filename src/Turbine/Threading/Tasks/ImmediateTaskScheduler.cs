/*
 * Singleton scheduler that runs each action synchronously on the calling thread, inside QueueTask.
 */
namespace Turbine.Threading.Tasks
{
	public class ImmediateTaskScheduler : ITaskScheduler
	{
		public static readonly ITaskScheduler Instance = new ImmediateTaskScheduler();

		private ImmediateTaskScheduler()
		{ }

		public void QueueTask(System.Action action)
		{
			Guard.Argument.IsNotNull(action, nameof(action));

			action();
		}
	}
}
