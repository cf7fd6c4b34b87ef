namespace Turbine.Resources.ResourceProviders.Caching
{
	/// <summary>
	/// A cache operation.
	/// </summary>
	public enum CacheOperation
	{
		/// <summary>
		/// Copy from server to cache.
		/// </summary>
		Copy,

		/// <summary>
		/// Move from server to cache.
		/// </summary>
		Move
	}
}
