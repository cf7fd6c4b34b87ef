/*
 * Quality levels spaced 50 apart from -100 to 100, with Medium at zero.
 */
namespace Turbine.Devices
{
	public enum Quality
	{
		VeryLow = -100,
		Low = -50,
		Medium = 0,
		High = 50,
		VeryHigh = 100
	}
}
