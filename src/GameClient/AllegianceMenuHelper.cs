/*
 * Unity click handler that queues the allegiance menu panel, with a fresh AllegianceMenu as its
 * data context on each click.
 */
using UnityEngine;
using Turbine;

namespace GameClient
{
	public class AllegianceMenuHelper : MonoBehaviour
	{
		public void OnAllegianceMenuClick()
		{
			PanelOptions options = new PanelOptions
			{
				DataContext = new AllegianceMenu(),
				panelType = PanelType.AllegianceMenu
			};

			var queue = ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewQueue;
			queue.EnqueuePanel(options);
		}
	}
}
