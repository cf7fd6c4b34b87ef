/*
 * Exposes a bindable flag that says whether a panel type passed in from outside equals the type
 * chosen in the editor for this component.
 */
using GameClient;
using Turbine;
using Turbine.Bindings;
using Turbine.ComponentModel;
using Turbine.Unity;
using Turbine.Unity.UI;
using UnityEngine;

namespace Assets.Scripts.UI {
    class CheckCurrentPanelType : NotificationMonoBehaviour {
        [SerializeField]
        private PanelType type;     //set in the editor

        private bool match;
        
        #region PanelType
        /// <summary>
        /// This property can only be written. Each assignment recomputes Match, so Match always
        /// reflects the last type supplied.
        /// </summary>
        public PanelType CurrentPanelType {
            set {
                Match = type == value;
            }
        }
        #endregion
        
        #region Bindable Properties
        public bool Match {
            get { return match; }
            set { SetProperty(ref match, value, "Match"); }
        }
        #endregion
    }
}
