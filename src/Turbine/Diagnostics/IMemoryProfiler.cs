namespace Turbine.Diagnostics
{
	/// <summary>
	/// A profiler whose regions measure memory use.
	/// </summary>
	public interface IMemoryProfiler : IProfiler
	{
	}
}
