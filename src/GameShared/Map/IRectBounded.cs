namespace GameShared.Map {
	/// <summary>
	/// Interface to define objects bounded by a rectangle. That's all :P
	/// </summary>
	public interface IRectBounded
	{
		/// <summary>
		/// The bounding rectangle used for spatial lookups.
		/// </summary>
		MapRect Extents { get; }
	}
}
