/*
 * Defines horizontal and vertical alignment options, each with Undefined as its default value and
 * a Stretch mode.
 */
namespace Turbine.Unity
{
	public enum HorizontalAlignment
	{
		Undefined,
		Center,
		Left,
		Right,
		Stretch,
	}

	public enum VerticalAlignment
	{
		Undefined,
		Bottom,
		Middle,
		Top,
		Stretch,
	}
}
