namespace GameClient
{
	public static class ObjectExtensions
	{
		/// <summary>
		/// Whether the reference is null, without calling any == operator the type defines.
		/// </summary>
		public static bool IsNull(this object obj)
		{
			return ReferenceEquals(obj, null);
		}
	}
}
