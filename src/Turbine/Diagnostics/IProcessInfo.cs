/*
 * Reports a process's resident and virtual byte counts and its suspend count.
 */
namespace Turbine.Diagnostics
{
	public interface IProcessInfo
	{
		long ResidentBytes { get; }
		long VirtualBytes { get; }
		int SuspendCount { get; }
	}
}
