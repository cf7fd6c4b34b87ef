using GameClient;
using Turbine.Threading.Deferrable;
using UnityEngine;
using Turbine.Unity;
using Turbine.ComponentModel;
using GameShared;
using ServiceClients;
using Turbine.Bindings;
using Turbine.Unity.Styling;
using UnityEngine.UI;

namespace Assets.Scripts.Tutorial.Commands
{
    /// <summary>
    /// Tutorial step that writes text into a Unity UI Text component.
    /// </summary>
    public class TutorialCommandSetText : TutorialCommandBase
	{
        // The object to set the text for
        private Text target;

        protected override void OnEnterStage()
        {
            // The text of the object tagged with the stage name becomes the localized string key.
            this.target = this.FindGameObjectWithTagMatchingStageName().GetComponent<Text>();
            this.target.text = LocalizationService.Current.Get(this.stage.StringKey);
            this.Finish();
        }
    }
}
