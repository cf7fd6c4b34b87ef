/*
 * Singleton scheduler that checks for disposal and then starts a new dedicated thread for each
 * queued action.
 */
namespace Turbine.Threading.Tasks
{
	using System.Threading;

	public sealed class ThreadTaskScheduler : DisposableObject, ITaskScheduler
	{
		public static readonly ITaskScheduler Instance = new ThreadTaskScheduler();

		private ThreadTaskScheduler()
		{ }

		public void QueueTask(System.Action action)
		{
			CheckDisposed();
			var thread = new Thread(state => action());
			thread.Start();
		}
	}
}
