/*
 * Delegate that writes a format string with arguments to a given logger.
 */
namespace Turbine.Logging
{
	public delegate void LogWriterDelegate( ILogger logger, string format, object[] arguments );
}
