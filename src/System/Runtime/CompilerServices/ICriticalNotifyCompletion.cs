/*
 * Adds UnsafeOnCompleted, which takes an Action continuation, on top of INotifyCompletion.
 */
namespace System.Runtime.CompilerServices
{
    public interface ICriticalNotifyCompletion : INotifyCompletion
    {
        void UnsafeOnCompleted(Action continuation);
    }
}
