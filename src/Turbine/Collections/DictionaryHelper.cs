/*
 * Holds two assembly-internal integer constants, 4 and 32, shared by name.
 */
namespace Turbine.Collections
{
	internal static class DictionaryHelper
	{
		internal const int KMinBuckets = 4;
		internal const int KInitialCapacity = 32;
	}
}
