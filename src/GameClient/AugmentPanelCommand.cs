/*
 * Wraps a push command so that a panel already on top of the stack has its data context swapped
 * instead of being pushed again. Assigning PushOrAugmentCommand stores the inner command. The
 * first assignment also installs a RelayCommand as the base Command, which routes execution and
 * can-execute checks through PushOrAugment and CanPush.
 */
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Unity.Bindings;
using UnityEngine;
using Log = UnityEngine.Debug;

namespace GameClient {
    public class AugmentPanelCommand : PanelCommand {
        protected ICommand proxyCommand;
        protected ICommand pushCommand;

        public AugmentPanelCommand() : base() { }

        /// <summary>
        /// A command to push or augment the given panel
        /// </summary>
        public ICommand PushOrAugmentCommand {
            get { return proxyCommand; }
            set {
                pushCommand = value;

                // Only the first assignment builds the relay. Later assignments just replace
                // pushCommand, which the relay reads each time it runs.
                if (base.Command == null) {
                    base.Command = new RelayCommand(
                        (arg) => {
                            PushOrAugment((PanelOptions)arg);
                        }, (arg) => {
                            return CanPush((PanelOptions)arg);
                        });
                }
                SetProperty(ref proxyCommand, value, "PushOrAugmentCommand");
            }
        }

        /// <summary>
        /// Requires PushOrAugmentCommand to have been set first; otherwise pushCommand is null.
        /// </summary>
        public bool CanPush(PanelOptions arg) {
            return pushCommand.CanExecute(arg);
        }
        public void PushOrAugment(PanelOptions arg) {
            PanelViewStack panelStack = PanelViewService.Current.PanelViewStack;
            // The type check and the new data context come from this command's PanelOptions. The
            // arg value is only forwarded to the inner command when falling back to a push.
            if (panelStack.CurrentPanelType == PanelOptions.panelType) {
                PanelView showingPanel = PanelViewService.Current.GetShowingPanel(PanelOptions.panelType);
                Bindings pBindings = showingPanel.GetComponent<Bindings>();
                // If the showing panel has no Bindings component, control falls through to a
                // normal push.
                if (pBindings != null) {
                    pBindings.DataContext = PanelOptions.DataContext;
                    return;
                }
            }
            pushCommand.Execute(arg);
        }
    }
}
