/*
 * Toggles the service's existing panel of panelType, or creates one with no parent and shows it
 * when creation resolves.
 */
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace GameClient
{
	public class PanelViewToggle : MonoBehaviour
	{
		public PanelType panelType;

		public void Toggle ()
		{
			PanelView panel = PanelViewService.Current.GetAnyPanel(panelType);

			if (panel != null)
				panel.Toggle();
			else
			{
				PanelViewService.Current.CreatePanelViewDeferred(panelType, null).Then((panelView) => {
					panelView.Show();
				});
			}
		}
	}
}
