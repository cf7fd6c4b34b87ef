/*
 * Producer side of a typed promise: succeed with a value, fail, or notify progress.
 */
using System;

namespace Turbine.Threading.Deferrable
{
	public interface IDeferred<T>
	{
		IPromise<T> Promise { get; }

		void Succeed( T value );

		void Fail( Exception exception );

		void Notify( object progress );
	}
}
