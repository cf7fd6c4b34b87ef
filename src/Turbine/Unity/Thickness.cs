using System.ComponentModel;
using Turbine.Unity.TypeConverters;

namespace Turbine.Unity
{
	/// <summary>
	/// The widths of the four edges of a rectangle: left, top, right, bottom.
	/// </summary>
	[TypeConverter(typeof(ThicknessConverter))]
	public struct Thickness
	{
		/// <summary>
		/// Gets a thickness of zero on every edge.
		/// </summary>
		public static readonly Thickness Empty = new Thickness(0f);

		public float Left { get; set; }

		public float Top { get; set; }

		public float Right { get; set; }

		public float Bottom { get; set; }

		/// <summary>
		/// Creates a thickness of the same width on every edge.
		/// </summary>
		public Thickness(float uniformLength)
			: this(uniformLength, uniformLength, uniformLength, uniformLength)
		{
		}

		public Thickness(float left, float top, float right, float bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}
	}
}
