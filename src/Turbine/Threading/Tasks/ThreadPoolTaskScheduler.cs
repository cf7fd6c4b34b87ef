/*
 * Singleton scheduler that checks for disposal and then queues each action as a .NET thread pool
 * work item.
 */
namespace Turbine.Threading.Tasks
{
	using System.Threading;

	public sealed class ThreadPoolTaskScheduler : DisposableObject, ITaskScheduler
	{
		public static readonly ITaskScheduler Instance = new ThreadPoolTaskScheduler();

		private ThreadPoolTaskScheduler()
		{ }

		public void QueueTask(System.Action action)
		{
			CheckDisposed();
			ThreadPool.QueueUserWorkItem(state => action());
		}
	}
}
