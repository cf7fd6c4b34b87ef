namespace GameClient
{
	/// <summary>
	/// A command of the admin console. The console finds a public method named Execute by the number of
	/// arguments typed and converts each argument to that method's parameter type.
	/// </summary>
	public interface IAdminBoxCommand
	{
		string CommandName { get; }

		string GetHelpMessage(bool verbose = false);
	}
}
