/*
 * Untyped producer side of a promise, plus a contract that returns a value as a typed promise.
 */
using System;

namespace Turbine.Threading.Deferrable
{
	public interface IDeferred
	{
		IPromise Promise { get; }

		void Succeed();

		void Fail( Exception exception );

		void Notify( object progress );
	}

	public interface IDeferredValue<T>
	{
		IPromise<T> GetValueDeferred();
	}
}
