using System.ComponentModel;

namespace Assets.Scripts.UI
{
    using System;
    using Assets.Scripts.Services.City;
    using GameClient;

    /// <summary>
    /// The Training Progress Bar for the City or Lords Keep.
    /// </summary>
    /// <seealso cref="Assets.Scripts.UI.ProgressBar" />
    internal class TrainingBar : ProgressBar
    {
        private bool isClaimable;
        private BuildingTrainingModel trainingModel;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="TrainingBar"/> is claimable.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is claimable; otherwise, <c>false</c>.
        /// </value>
        public bool IsClaimable
        {
            get
            {
                return this.isClaimable;
            }

            set
            {
                this.SetProperty(ref this.isClaimable, value, nameof(this.IsClaimable));
            }
        }

        /// <summary>
        /// Gets or sets the training model.
        /// </summary>
        /// <value>
        /// The training model.
        /// </value>
        public BuildingTrainingModel TrainingModel
        {
            get
            {
                return this.trainingModel;
            }

            set
            {
                this.SetProperty(ref this.trainingModel, value, nameof(this.TrainingModel));
            }
        }

        public override void Initialize(PlatformBase platform)
        {
            base.Initialize(platform);
            this.TrainingModel = platform.BuildingEntry.TrainingModel;
            // A finished training shows as claimable with no countdown, so the times are set only
            // while it is still running.
            this.IsClaimable = this.TrainingModel.CanCollect;
            if (!this.IsClaimable)
            {
                this.TotalTime = this.TrainingModel.TotalDuration;
                this.TimeRemaining = this.TrainingModel.SecondsRemaining;
            }
        }       

        /// <summary>
        /// Called when [building entry changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        public override void BuildingPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // A new training model on the building resets the bar; other building changes are
            // ignored.
            if (args.PropertyName == nameof(BuildingModelEntry.TrainingModel))
            {
                this.Reclaim();
            }
        }

        /// <summary>
        /// Update this instance.
        /// </summary>
        private void Update()
        {
            // Flips to claimable once, on the frame the training completes; later frames keep
            // updating the remaining time.
            if (this.trainingModel.CanCollect && !this.IsClaimable)
            {
                this.IsClaimable = true;
            }
            else
            {
                this.TimeRemaining = this.trainingModel.SecondsRemaining;
            }
        }

        public override void Reclaim()
        {
            // Clears the claimable state before the base reset so a reused bar does not start out
            // claimable.
            this.IsClaimable = false;
            base.Reclaim();
        }
    }
}
