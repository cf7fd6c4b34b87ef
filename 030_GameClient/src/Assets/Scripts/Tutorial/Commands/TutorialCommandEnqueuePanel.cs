using Assets.Scripts.Tutorial;
using GameClient;
using UnityEngine;

namespace Assets.Scripts.Tutorial.Commands
{
    public partial class TutorialCommandEnqueuePanel : TutorialCommandBase
    {
        /// <summary>
        /// A command that holds a panel queue and a panel type for enqueuing a panel.
        /// </summary>
        protected const string PropertyNameCurrentPanelType = "CurrentPanelType";
        private PanelViewQueue queue;
        private PanelType panelType;

        public TutorialCommandEnqueuePanel() : base()
        {
        }
    }
}
