namespace GameClient
{
	using System;
	using UnityEngine;
	
	/// <summary>
	/// Allows admins to set active player preferences to different values.
	/// </summary>
    public class SetPlayerPrefCommand : TopLevelAdminCommand
    {
		public override string CommandName
		{
			get{  	return "pref"; }
		}
		
		public override string GetHelpMessage(bool verbose = false)
		{
			return "sets the given player pref to the given value.";
		}
		
		public override bool ExecuteCommand(string i_command, AdminInputBox i_ui)
		{
			// Expects "<word> <key> <value>"; the first word is not read, and words after the
			// value are dropped.
			string[] arguments = i_command.Split(new char[]{' '}, StringSplitOptions.RemoveEmptyEntries);
			if(arguments.Length < 3)
			{
				return false;
			}
			int intus;
			float floatus;
			// Exactly one write per key: "5" is stored as int, "2.5" as float, and anything
			// else as string.
			if(int.TryParse(arguments[2], out intus))
			{
				PlayerPrefs.SetInt(arguments[1], intus);
			}
			else if(float.TryParse(arguments[2], out floatus))
			{
				PlayerPrefs.SetFloat(arguments[1],floatus);
			}
			else
			{
				PlayerPrefs.SetString(arguments[1], arguments[2]);
			}
			return true;
		}
    }
}
