namespace Turbine.Diagnostics
{
	/// <summary>
	/// A profiler whose regions measure time spent.
	/// </summary>
	public interface IPerformanceProfiler : IProfiler
	{
	}
}
