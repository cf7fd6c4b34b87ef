/*
 * At Awake, makes sure this object has a PanelView. Unless the type is Invalid, it then registers
 * that view with PanelViewService under the chosen type.
 */
using UnityEngine;

namespace GameClient {
    public class PanelPreloader : MonoBehaviour {
        public PanelType panelType;
        private void Awake() {
            var panel = gameObject.GetOrAddComponent<PanelView>();

            if (panelType != PanelType.Invalid) {
                PanelViewService.Current.AddPanel(panelType, panel);
            }
        }
    }
}
