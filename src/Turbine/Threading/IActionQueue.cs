/*
 * Queue of time-constrained actions processed under a constraint exposing HasExpired, plus a
 * runner delegate for one action.
 */
using System;

namespace Turbine.Threading
{
	public delegate bool ActionRunner( ITimeConstraint timeConstraint, Func<ITimeConstraint, bool> action );

	public interface IActionQueue
	{
		void Enqueue( Func<ITimeConstraint, bool> func );
		void Process( ITimeConstraint timeConstraint );
	}

	public interface ITimeConstraint
	{
		bool HasExpired { get; }
	}
}
