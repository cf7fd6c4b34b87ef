/*
 * Reports the current process's working set and virtual memory size, read fresh on each access.
 * SuspendCount is always zero.
 */
using System.Diagnostics;

namespace Turbine.Diagnostics
{
	public class ProcessInfo : IProcessInfo
	{
		public long ResidentBytes
		{
			get { return Process.GetCurrentProcess().WorkingSet64; }
		}

		public int SuspendCount
		{
			get { return 0; }
		}

		public long VirtualBytes
		{
			get { return Process.GetCurrentProcess().VirtualMemorySize64; }
		}
	}
}
