using GameClient;
using Turbine;
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace Assets.Scripts.UI
{
    /// <summary>
    /// In the editor, F5 toggles the admin command panel, creating it if it does not exist yet.
    /// </summary>
    internal class AdminPanelMonitor : MonoBehaviour
    {
        public void Update ()
        {
            // Only active when running in the editor, never in player builds.
            if (Application.isEditor) {
                if (Input.GetKeyDown (KeyCode.F5)) {
                    // Reuses an existing admin panel; only when none exists is one created and
                    // shown once creation completes.
                    var panel = PanelViewService.Current.GetAnyPanel (PanelType.AdminCommand);
                    if (panel != null) {
                        panel.Toggle ();
                    } else {
                        PanelViewService.Current.CreatePanelViewDeferred (PanelType.AdminCommand, null).Then (panelView => {
                            panelView.Show ();
                        });
                    }
                }
            }
        }
    }
}
