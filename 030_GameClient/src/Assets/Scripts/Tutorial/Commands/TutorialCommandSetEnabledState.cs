using Assets.Scripts.Tutorial;

namespace Assets.Scripts.Tutorial.Commands
{
    public partial class TutorialCommandSetEnabledState : TutorialCommandBase
    {
        /// <summary>
        /// A command that applies an enabled state, with no behaviour of its own here.
        /// </summary>
        public TutorialCommandSetEnabledState() : base()
        {
        }
    }
}
