using GameClient;
using Turbine.Threading.Deferrable;
using UnityEngine;
using Turbine.Unity;
using Turbine.ComponentModel;
using GameShared;
using ServiceClients;
using XmlCommandService = TurbineAvro.XmlCommandService;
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
    }
}
