using Turbine.ComponentModel;
using Turbine.Unity;
using Turbine.Unity.UI;
using UnityEngine;

namespace GameClient {
    /// <summary>
    /// UI command that passes its PanelOptions as the command parameter.
    /// </summary>
    public class PanelCommand : UICommand {
        [SerializeField]
        protected PanelOptions panelOptions = new PanelOptions();

        public PanelCommand() : base() { }

        // Bindable instance of Panel Options
        // Used to define options for swapping different panels through various interactions
        public virtual PanelOptions PanelOptions {
            get { return panelOptions; }
            set { SetProperty(ref panelOptions, value, onValueChanged: OnPanelOptionsChanged); }
        }

        public object DataContext {
            get { return panelOptions.DataContext; }
            set { panelOptions.DataContext = value; }
        }

        public object ModelInitArg {
            get { return panelOptions.ModelInitArg; }
            set { panelOptions.ModelInitArg = value; }
        }

        /// <summary>
        /// Unity cannot serialize the parameter, so it is set again from the serialized
        /// panelOptions at Start.
        /// </summary>
        protected override void Start() {
            // NOTE: This is required because Unity cannot serialize the panel options `generic, type so we must overwrite the whole thing using this method.
            ResetCommandParameter();
            base.Start();
        }

        /// <summary>
        /// Keeps CommandParameter pointing at the new options object after each replacement.
        /// </summary>
        protected virtual void OnPanelOptionsChanged(PanelOptions oldValue, PanelOptions newValue) {
            ResetCommandParameter();
        }

        protected virtual void ResetCommandParameter() {
            this.CommandParameter = panelOptions;
        }

        public void Execute() {
            // Runs only when the command allows it, so a blocked command makes this call do
            // nothing.
            if (this.Command.CanExecute(this.CommandParameter)){
                this.Command.Execute(this.CommandParameter);
            }
        }
    }
}
