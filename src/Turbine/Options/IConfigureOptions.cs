/*
 * Configuration step with a priority; CreateOptions runs these in ascending Priority order.
 */
using System;

namespace Turbine.Options
{
	public interface IConfigureOptions<TOptions>
	{
		int Priority { get; }

		void Configure( IServiceProvider serviceProvider, TOptions options );
	}
}
