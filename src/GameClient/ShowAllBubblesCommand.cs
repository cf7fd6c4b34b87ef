namespace GameClient
{
	using UnityEngine;
	
	/// <summary>
	/// Allows admins to make every bubbler in the scene show its bubble.
	/// </summary>
    public class ShowAllBubblesCommand : TopLevelAdminCommand
    {
		public override string CommandName
		{
			get{  	return "bubbles"; }
		}
		
		public override string GetHelpMessage(bool verbose = false)
		{
			return "finds all objects in the scene that generate ui bubbles and tells them to show their bubbles.";
		}
		
		public override bool ExecuteCommand(string i_command, AdminInputBox i_ui)
		{
			// FindObjectsOfType returns only active, loaded objects, so a Bubbler on an inactive
			// object keeps its bubble hidden.
			Bubbler[] bubblers = GameObject.FindObjectsOfType<Bubbler>();
			foreach (Bubbler bubbler in bubblers) {
				bubbler.ShowBubble(true);
			}
			return true;
		}
    }
}
