/*
 * Selects the player's liege, when one is set, as the tutorial stage starts, and then finishes the
 * stage at once.
 */
using Assets.Scripts.Tutorial;
using GameClient;
using GameClient.Allegiance;

using Turbine;

namespace Assets.Scripts.Tutorial.Commands
{
    public class TutorialCommandSelectLiege : TutorialCommandBase
    {
        public TutorialCommandSelectLiege() : base()
        {
        }

        /// <summary>
        /// Any exception thrown here is caught by Begin, which logs it and marks the command
        /// Failed.
        /// </summary>
        protected override void OnEnterStage()
        {
            var liegeId = ServiceProvider.Current.GetRequiredService<AllegianceModel>().MyAllegiance.LiegeID;
            // With no liege set, nothing is selected but the stage still finishes.
            if (liegeId != System.Guid.Empty)
            {
                // The returned result is ignored, so the stage finishes without waiting for the
                // selection.
                ServiceProvider.Current.GetRequiredService<PlayerModel>().SelectPlayerDeferred(liegeId);
            }
            this.Finish();
        }
    }
}
