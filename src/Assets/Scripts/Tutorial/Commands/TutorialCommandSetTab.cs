/*
 * A tutorial stage that waits until a given panel is the panel stack's current one. It finishes
 * either straight away or on a later CurrentPanelType change notice, and it detaches its handler
 * when it finishes.
 */
using Turbine;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;
using Turbine.Unity.Styling;
using UnityEngine;
using Logger = Turbine.Logging.LogManager;
using System.Xml.Serialization;
using ServiceClients;
using Avro.IO;
using Turbine.Json;
using Turbine.WebUtils;

namespace Assets.Scripts.Tutorial.Commands
{
    public class TutorialCommandSetTab : TutorialCommandBase
	{
        protected const string PropertyNameCurrentPanelType= "CurrentPanelType";

        private GameClient.PanelViewStack stack;
        private GameClient.PanelType panelType;

        protected override void OnEnterStage()
        {
            // The stage name is the panel type of the tab; the stage finishes once that panel is
            // the current one on the panel stack, pushing it there if it is not.
            this.panelType = (GameClient.PanelType)System.Enum.Parse(typeof(GameClient.PanelType), this.stage.Name);
            this.stack = GameClient.PanelViewService.Current.PanelViewStack;
            // Subscribing before the push means a change raised while the push completes is not
            // missed.
            this.stack.PropertyChanged += this.Stack_PropertyChanged;

            if (this.stack.CurrentPanelType != this.panelType)
            {
                GameClient.PanelOptions options = new GameClient.PanelOptions();
                options.panelType = this.panelType;
                this.stack.PushPanelDeferred(options);
            }
            // This covers the case where the panel was already current, or became current during
            // the push, so that no change notice arrives.
            this.FinishIfCurrent();
        }

        private void Stack_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == PropertyNameCurrentPanelType)
            {
                this.FinishIfCurrent();
            }
        }

        private void FinishIfCurrent()
        {
            // The Running check keeps Finish from running twice, for example when both the direct
            // check and a change notice see the panel as current.
            if (this.currentState == State.Running && this.stack.CurrentPanelType == this.panelType)
            {
                this.Finish();
            }
        }

        protected override void OnFinishStage()
        {
            // Detaching stops a finished stage from reacting to later panel changes on the shared
            // stack.
            this.stack.PropertyChanged -= this.Stack_PropertyChanged;
            base.OnFinishStage();
        }
    }
}
