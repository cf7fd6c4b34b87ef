/*
 * Declares one method, OnCompleted, which receives an Action continuation delegate.
 */
namespace System.Runtime.CompilerServices
{
    public interface INotifyCompletion
    {
        void OnCompleted(Action continuation);
    }
}
