/*
 * Producer side of a typed promise: the owner completes it through Succeed, Fail and Notify, which
 * forward to a private Promise subclass that re-exposes those methods under the same names, while
 * consumers get the same object only as IPromise<TDeferredType>.
 */
namespace Turbine.Threading.Deferrable
{
	using System;

	using Turbine.Collections;

	public class Deferred<TDeferredType> : IDeferred<TDeferredType>
	{
		private DeferredPromise<TDeferredType> promise;

		public Deferred()
		{
			promise = new DeferredPromise<TDeferredType>();
		}

		public IPromise<TDeferredType> Promise
			=> promise;

		public void Succeed(TDeferredType result)
			=> promise.Succeed(result);

		public void Fail(Exception exception)
			=> promise.Fail(exception);

		public void Notify(object progressArgs)
			=> promise.Notify(progressArgs);

		private class DeferredPromise<TPromiseType> : Promise<TPromiseType>
		{
			public new void Succeed(TPromiseType result)
				=> base.Succeed(result);

			public new void Fail(Exception exception)
				=> base.Fail(exception);

			public new void Notify(object progressArgs)
				=> base.Notify(progressArgs);
		}
	}
}
