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
using TinyJSON;

namespace Assets.Scripts.Tutorial.Commands
{
    /// <summary>
    /// Tutorial step tied to a panel stack and the panel type shown on it.
    /// </summary>
    public class TutorialCommandSetTab : TutorialCommandBase
	{
        /// <summary>
        /// Property name for the current panel type, kept in one constant so it is spelled the same
        /// everywhere.
        /// </summary>
        protected const string PropertyNameCurrentPanelType= "CurrentPanelType";

        private GameClient.PanelViewStack stack;
        private GameClient.PanelType panelType;
    }
}
