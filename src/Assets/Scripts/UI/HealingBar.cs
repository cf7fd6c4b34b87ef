/*
 * A progress bar that shows a building's healing countdown. Initialize reads the healing model
 * from the building entry, Update keeps the remaining time in step with that model, and a change
 * to the building's IsHealing property resets the bar through Reclaim.
 */
using GameClient;

namespace Assets.Scripts.UI
{
    class HealingBar : ProgressBar
    {
        private bool isClaimable;
        public bool IsClaimable
        {
            get { return isClaimable; }
            set { SetProperty(ref isClaimable, value); }
        }

        private BuildingHealingModel healingModel;
        public BuildingHealingModel HealingModel
        {
            get { return healingModel; }
            set { SetProperty(ref healingModel, value); }
        }

        /// <summary>
        /// The base initialization runs first and the platform's building entry must already have a
        /// healing model. Both the total duration and the remaining seconds are read from that
        /// model, so the bar starts from the right fraction.
        /// </summary>
        public override void Initialize(Assets.Scripts.Services.City.PlatformBase platform)
        {
            base.Initialize(platform);
            
            HealingModel = platform.BuildingEntry.HealingModel;

            TotalTime = HealingModel.TotalDuration;
            TimeRemaining = HealingModel.SecondsRemaining;
        }

        /// <summary>
        /// This reacts to every change of IsHealing, whether healing has started or ended, and to
        /// no other property.
        /// </summary>
        public override void BuildingPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "IsHealing")
            {
                // Did a new healing start?
                Reclaim();
            }
        }

        /// <summary>
        /// Re-reads the model's remaining seconds on each call instead of counting down locally, so
        /// the bar cannot drift from the model.
        /// </summary>
        void Update()
        {
            TimeRemaining = HealingModel.SecondsRemaining;
        }

        /// <summary>
        /// The bar is marked not claimable before the base reset runs.
        /// </summary>
        public override void Reclaim()
        {
            IsClaimable = false;
            base.Reclaim();
        }
    }
}
