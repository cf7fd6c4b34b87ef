/*
 * Serializable, cloneable settings describing how a panel is shown: its type, show and hide
 * animation flags, transition order, enabled flag and debug settings. They also carry the data
 * context and model init argument handed to the panel. Each of those two values can be a stored
 * object, or be read live from the Bindings data context of a linked GameObject.
 */
using System;
using Turbine.ComponentModel;
using Turbine.Unity.Bindings;
using UnityEngine;

namespace GameClient {
    [Serializable]
    public class PanelOptions : NotificationObject, ICloneable {
        #region Transition Types
        public enum PanelTransitionType {
            ShowThenHide,
            HideThenShow,
            ShowWithoutHide
        }
        #endregion

        #region Bindable Fields
        public bool animateShow = true;
        public bool animateHide = true;
        public PanelTransitionType transitionType;
        [SearchableEnum]
        public PanelType panelType;
        public bool panelEnabled = true;

        [Tooltip("Please turn this off when you no longer need logging. We don't want to ship with extra logging.")]
        public bool debugging;
        [Tooltip("Customizes your debug message. Must have debugging turned on to see this message.")]
        public string debugMessage;
        #endregion

        #region Bindable Properties
        public GameObject dataContextSource;
        public GameObject modelInitArgSource;

        protected object dataContext;
        protected object modelInitArg;


        public object DataContext {
            get {
                // When a source object is set, the getter returns that object's live Bindings data
                // context. In that case it ignores whatever the setter stored.
                if (dataContextSource != null) {
                    var bindings = dataContextSource.GetComponent<Bindings>();
                    return bindings.DataContext;
                }
                else {
                    return dataContext;
                }
            }
            set {
                dataContext = value;
            }
        }

        public object ModelInitArg {
            get {
                // Follows the same rule as DataContext; the value read is again the source's
                // Bindings DataContext.
                if (modelInitArgSource != null) {
                    var bindings = modelInitArgSource.GetComponent<Bindings>();
                    return bindings.DataContext;
                }
                else {
                    return modelInitArg;
                }
            }
            set {
                modelInitArg = value;
            }
        }

        /// <summary>
        /// Excluded from serialization, so it starts as null after deserialization.
        /// </summary>
        [NonSerialized]
        protected PanelOptions currentlySelectedTab;

        public PanelOptions CurrentlySelectedTab {
            get { return currentlySelectedTab; }
            set { SetProperty(ref currentlySelectedTab, value); }
        }
        #endregion

        /// <summary>
        /// Copies the type, animation flags, transition type and both value/source pairs into a new
        /// instance. panelEnabled, debugging, debugMessage and the selected tab keep their field
        /// defaults in the copy.
        /// </summary>
        public object Clone() {
            return new PanelOptions {
                panelType = panelType,
                animateHide = animateHide,
                animateShow = animateShow,
                transitionType = transitionType,
                modelInitArg = modelInitArg,
                modelInitArgSource = modelInitArgSource,
                dataContext = dataContext,
                dataContextSource = dataContextSource
            };
        }

        public override string ToString() {
            var sb = new System.Text.StringBuilder();
            sb.AppendFormat("PanelType: {0}", panelType);
            sb.AppendFormat("TransitionType: {0}", transitionType);
            return sb.ToString();
        }
    }
}
