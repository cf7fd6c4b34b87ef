namespace Turbine
{
	/// <summary>
	/// Sentinel values compared by reference.
	/// </summary>
	public static class Value
	{
		/// <summary>
		/// Marks that there is no value, as distinct from a null value.
		/// </summary>
		public static readonly object Undefined = new UndefinedValue();

		private sealed class UndefinedValue
		{
			public override string ToString()
			{
				return "(undefined)";
			}
		}
	}
}
