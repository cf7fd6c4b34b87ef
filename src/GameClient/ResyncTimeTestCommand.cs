/*
 * Admin command "test" that parses its first argument as a whole number of seconds and sets the
 * shared DateTimeService clock offset to that span. It returns false when the argument isn't an
 * integer.
 */
namespace GameClient
{
	using System;
	
	using AdminInputBox = global::AdminInputBox;
	using DateTimeService = GameShared.DateTimeService;

    public class ResyncTimeTestCommand : IAdminBoxCommand
    {
		public string CommandName
		{
			get{  	return "test"; }
		}
		
		public string GetHelpMessage(bool verbose = false)
		{
			return "Sets the max time allowed for a resync. After this time we will force a bootstrap instead.";
		}
		
		public bool Execute(string name, AdminInputBox adminBox)
		{
			return Execute(name, string.Empty, adminBox);
		}

		public bool Execute(string name, string option, AdminInputBox adminBox)
		{
			int testValue = 0;
			if(int.TryParse(name, out testValue))
			{
				// For example, "90" yields an offset of one minute thirty seconds, and "-30"
				// shifts the clock back.
				DateTimeService.Current.TimeOffset = new TimeSpan(0, 0, 0, testValue);
				return true;
			}

			return false;
		}
    }
}
