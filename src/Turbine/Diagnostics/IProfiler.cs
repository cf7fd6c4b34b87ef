/*
 * Profiler contract exposing regions through a callback, lookup of one region by id, and Reset.
 */
using System;
using System.Collections.Generic;

namespace Turbine.Diagnostics
{
	public interface IProfiler
	{
		void AccessRegions( Action<ICollection<ProfileRegion>> accessor );

		ProfileRegion GetRegion( ProfileRegionId id );

		void Reset();
	}
}
