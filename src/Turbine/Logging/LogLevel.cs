/*
 * Log levels rising in severity from Trace at 1 to Fatal at 6, with Off at 0.
 */
namespace Turbine.Logging
{
	public enum LogLevel
	{
		Off = 0,
		Trace = 1,
		Debug = 2,
		Information = 3,
		Warning = 4,
		Error = 5,
		Fatal = 6
	}
}
