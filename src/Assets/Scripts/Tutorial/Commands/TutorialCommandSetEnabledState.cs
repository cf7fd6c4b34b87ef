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

        protected override void OnEnterStage()
        {
            // A registered object stays active and switches its first child, so it can be found
            // again to switch it back.
            UnityEngine.GameObject target = this.FindGameObjectWithTagMatchingStageName();
            FTUERegisteredGO registered = target.GetComponent<FTUERegisteredGO>();
            if (registered != null)
            {
                registered.SetActive(this.stage.EnabledState);
            }
            else
            {
                target.SetActive(this.stage.EnabledState);
            }
            this.Finish();
        }
    }
}
