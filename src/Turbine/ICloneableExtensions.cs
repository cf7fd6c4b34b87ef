using System;

namespace Turbine
{
	public static class ICloneableExtensions
	{
		/// <summary>
		/// A typed clone; null gives the default instead of throwing.
		/// </summary>
		public static T SafeClone<T>(this T cloneable) where T : ICloneable
		{
			if (cloneable == null)
			{
				return default(T);
			}

			return (T)cloneable.Clone();
		}
	}
}
