/*
 * Hands out a logger for a given name.
 */
namespace Turbine.Logging
{
	public interface ILogManager
	{
		ILogger GetLogger( string name );
	}
}
