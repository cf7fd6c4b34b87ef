/*
 * Progress of making a single resource resident, in bytes against its size.
 */
using Turbine.Threading.Deferrable;

namespace Turbine.Resources
{
	public interface IMakeResourceResidentProgress : IProgress
	{
		long ResidentBytes { get; }
		float ResidentBytesPercentage { get; }
		long ResourceSize { get; }
	}
}
