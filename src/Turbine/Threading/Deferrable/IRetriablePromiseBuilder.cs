/*
 * Builds retriable promises from factories for retry conditions, each taking an int and an
 * exception, and for throttling.
 */
using System;
using System.Collections.Generic;

namespace Turbine.Threading.Deferrable
{
	public interface IRetriablePromiseBuilder<TPromiseType>
	{
		IList<Func<Func<int, Exception, bool>>> ConditionFactories { get; set; }
		Func<Action<int>> ThrottleFactory { get; set; }
		Func<Func<int, IPromise>> ThrottlePromiseFactory { get; set; }

		TPromiseType Build();
	}
}
