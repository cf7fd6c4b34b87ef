/*
 * Random number source for integers, ranged integers and doubles.
 */
namespace Turbine
{
	public interface IRandom
	{
		int Next();
		int Next( int minValue, int maxValue );
		double NextDouble();
	}
}
