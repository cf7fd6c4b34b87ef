/*
 * Empty Task and Task<TResult> types plus a TaskAwaiter whose GetResult does nothing.
 */
namespace System.Threading.Tasks
{
    public abstract class Task
    {
    }

    public class TaskAwaiter
    {
        public void GetResult()
        {
        }
    }

    public abstract class Task<TResult> : Task
    {
    }
}
