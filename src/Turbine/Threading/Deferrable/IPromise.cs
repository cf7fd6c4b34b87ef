/*
 * Promise contracts: a shared base carrying state, exception and a handled flag, then untyped and
 * typed promises adding Succeeded and Failed events. PromiseState has Pending as zero, followed by
 * Succeeded and Failed.
 */
using System;

namespace Turbine.Threading.Deferrable
{
	public interface IPromise : IPromiseBase
	{
		event EventHandler<ResultEventArgs> Succeeded;
		event EventHandler<ResultEventArgs> Failed;
	}

	public interface IPromise<T> : IPromiseBase
	{
		T Result { get; }

		event EventHandler<ResultEventArgs<T>> Succeeded;
		event EventHandler<ResultEventArgs<T>> Failed;
	}

	public interface IPromiseBase
	{
		Exception Exception { get; }

		bool HasExceptionBeenHandled { get; }

		PromiseState State { get; }

		bool IsPending { get; }
		bool IsSucceeded { get; }
		bool IsFailed { get; }
		bool IsCompleted { get; }

		event EventHandler<PromiseUpdateEventArgs> Updated;
		void SetExceptionHandled();
	}

	public enum PromiseState
	{
		Pending,
		Succeeded,
		Failed
	}
}
