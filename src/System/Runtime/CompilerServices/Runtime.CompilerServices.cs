/*
 * Declares an empty generic value type named AsyncTaskMethodBuilder in the compiler-services
 * namespace.
 */
namespace System.Runtime.CompilerServices
{
	public struct AsyncTaskMethodBuilder<TResult>
	{
	}
}
