using ToolsShared.MapGeneration;
using Turbine.DependencyInjection;
using Turbine.Threading.Deferrable;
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

		protected override void ConfigureServices(IServiceCollection services)
		{
			base.ConfigureServices(services);
			// The map editor and the map generator's terrain tiles are found through the services.
			services.AddMapEditorService();
			services.AddTileSelectorService();
		}

		/// <summary>
		/// The tool's scene holds what it shows once the bootstrap is complete, so no game mode is
		/// loaded.
		/// </summary>
		protected override IPromise LoadGame()
		{
			return Promise.Success;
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
