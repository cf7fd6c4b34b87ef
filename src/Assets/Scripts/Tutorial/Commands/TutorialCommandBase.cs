/*
 * Base for tutorial steps. Begin stores the stage, marks the command Running and calls the
 * subclass's OnEnterStage. The subclass calls Finish, either at once or from a later event, which
 * runs OnFinishStage and then marks the command Finished. If either hook throws, the exception is
 * logged and the command is left Failed. CurrentState exposes which of these outcomes was reached.
 */
using System;
using GameShared;
using Turbine.Logging;

namespace Assets.Scripts.Tutorial.Commands
{
    public abstract partial class TutorialCommandBase
    {
        /// <summary>
        /// A new command is Prestart only because it is the enum's default value; nothing here
        /// assigns it.
        /// </summary>
        public enum State
        {
            Prestart,
            Running,
            Finished,
            Failed,
        }

        /// <summary>
        /// The logger is fetched again from the current log manager on every access.
        /// </summary>
        private static ILogger Logger
        {
            get { return LogManager.Current.GetLogger<TutorialCommandBase>(); }
        }

        protected TutorialStage_V1 stage;

        protected State currentState;

        public State CurrentState
        {
            get { return this.currentState; }
        }

        public void Begin(TutorialStage_V1 stageParameter)
        {
            this.stage = stageParameter;
            // The stage and Running state are set before the hook, so the hook can read
            // this.stage. A hook that calls Finish synchronously therefore ends the command
            // Finished before Begin returns.
            this.currentState = State.Running;

            try
            {
                this.OnEnterStage();
            }
            catch (Exception e)
            {
                // Anything OnEnterStage already did, such as adding listeners, is not undone here.
                Logger.Error("Error Starting Tutorial Stage: {0}", e.Message);
                this.currentState = State.Failed;
            }
        }

        protected abstract void OnEnterStage();

        protected void Finish()
        {
            try
            {
                this.OnFinishStage();
                // The state is set only after cleanup returns, so a throwing OnFinishStage leaves
                // the command Failed, not Finished.
                this.currentState = State.Finished;
            }
            catch (Exception e)
            {
                Logger.Error("Error Finishing Tutorial Stage {0}: " + e.Message);
                this.currentState = State.Failed;
            }
        }

        protected virtual void OnFinishStage()
        {
        }

        /// <summary>
        /// The active game object tagged with the stage's name, or null if there is none.
        /// </summary>
        protected UnityEngine.GameObject FindGameObjectWithTagMatchingStageName()
        {
            return UnityEngine.GameObject.FindGameObjectWithTag(this.stage.Name);
        }
    }
}
