namespace Turbine.Collections
{
	public static class SR
	{
		public static string GetString( string name )
		{
			// Could use a resource manager here, but considering this is a super dinky project, 
			// I think we can take the shortcut of just using a strings class.
			return name;
		}

		/// <summary>
		/// Every overload returns the name unchanged, and args are never formatted into it.
		/// </summary>
		public static string GetString( string name, params object[] args )
		{
			return name;
		}

		public static string GetString( string name, out bool usedFallback )
		{
			usedFallback = false;
			return name;
		}
	}
}
