/*
 * Declares a two-method interface whose SetStateMachine takes another instance of itself.
 */
namespace System.Runtime.CompilerServices
{
    public interface IAsyncStateMachine
    {
        void MoveNext();

        void SetStateMachine(IAsyncStateMachine stateMachine);
    }
}
