using UnityEngine;



namespace GameClient
{
    public class RoninEditorTool : RoninGame
	{
		/// <summary>
		/// Handlers take no arguments and return nothing.
		/// </summary>
		public delegate void BootstrapCompleteHandler();

		public void RegisterOnBootstrapComplete(BootstrapCompleteHandler handler)
		{
		}
		
		public void UnregisterOnBoostrapComplete(BootstrapCompleteHandler handler)
		{
		}
	}
}
