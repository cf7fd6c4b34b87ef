/*
 * Progress of making a batch of resources resident, counted three ways: resources, bytes, and
 * resources of unknown size, each with a resident count, a percentage and a total.
 */
using Turbine.Threading.Deferrable;

namespace Turbine.Resources
{
	public interface IMakeResourcesResidentProgress : IProgress
	{
		int ResidentResources { get; }
		float ResidentResourcesPercentage { get; }
		int TotalResourcesToMakeResident { get; }
		long ResidentBytes { get; }
		float ResidentBytesPercentage { get; }
		long TotalBytesToMakeResident { get; }
		int ResidentResourcesWithUnknownSizes { get; }
		float ResidentWithUnknownSizesPercentage { get; }
		int TotalResourcesWithUnknownSizesToMakeResident { get; }
	}
}
