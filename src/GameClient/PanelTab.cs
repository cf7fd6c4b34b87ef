/*
 * Marks a panel as a tab by exposing the tab type chosen in the editor and the PanelView on the
 * same object, which is looked up once and cached.
 */
using UnityEngine;

namespace GameClient {
    [RequireComponent(typeof(PanelView))]
    public class PanelTab : MonoBehaviour {
        [SearchableEnum]
        [SerializeField]
        PanelType tabPanelType;
        private PanelView panel;

        public PanelType TabPanelType {
            get { return tabPanelType; }
        }

        public PanelView Panel {
            get {
                if (panel == null) {
                    panel = GetComponent<PanelView>();
                }
                return panel;
            }
        }
    }
}
