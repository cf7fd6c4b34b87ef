/*
 * Opens the coordinate search panel on click. Each click builds a new CoordinateSearch view model,
 * so its positions come from the current camera center, and queues it with the panel view service.
 */
using Turbine;
using UnityEngine;

namespace GameClient
{
    public class CoordinateSearchHelper : MonoBehaviour
    {

        public CoordinateSearchHelper()
        {
        }

        public void OnCoordinateSearchClick()
        {
            PanelOptions panelOptions = new PanelOptions();
            panelOptions.DataContext = new CoordinateSearch();
            panelOptions.panelType = PanelType.CoordinateSearch;

            var queue = ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewQueue;
            queue.EnqueuePanel(panelOptions);
        }
    }
}
