/*
 * Calls Update on a command only when the command is not null.
 */
namespace Turbine.ComponentModel
{
	public static class ICommandExtensions
	{
		public static void SafeUpdate(this ICommand command)
		{
			if (command != null)
			{
				command.Update();
			}
		}
	}
}
