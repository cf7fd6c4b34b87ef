using UnityEngine;



namespace GameClient
{
    public class RoninEditorTool : RoninGame
	{
		/// <summary>
		/// Handlers take no arguments and return nothing.
		/// </summary>
		public delegate void BootstrapCompleteHandler();

		private BootstrapCompleteHandler bootstrapComplete;

		public RoninEditorTool()
		{
			// The bootstrap is complete once the game has initialized; the handlers are called then.
			this.Initialized += (sender, e) =>
			{
				BootstrapCompleteHandler handlers = this.bootstrapComplete;
				if (handlers != null)
				{
					handlers();
				}
			};
		}

		public void RegisterOnBootstrapComplete(BootstrapCompleteHandler handler)
		{
			this.bootstrapComplete += handler;
		}
		
		public void UnregisterOnBoostrapComplete(BootstrapCompleteHandler handler)
		{
			this.bootstrapComplete -= handler;
		}
	}
}
