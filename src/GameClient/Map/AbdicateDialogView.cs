/*
 * A panel for giving up a seat of power on the map. Unity's per-frame Update refreshes the body
 * text at most once a second; it is built from the base text, a yes or no line chosen by whether
 * the seat is on cooldown, and the cooldown time remaining. Confirming sends an abdicate request
 * for the selected map node and clears the panel queue straight away, without waiting for the
 * reply. On success the player requests a new home; failures are logged.
 */
using GameClient.SeatsOfPower;
using GameShared.Map;
using ServiceClients;
using System.Text;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using UnityEngine;
using Assets.Scripts.Utils;

namespace GameClient.Map
{
    public class AbdicateDialogView : PanelView
    {
        public class AbidcateParameters
        {
            public SeatsOfPowerModelEntry ModelEntry {get; set;}
            public MapSelectionData SelectionData {get; set;}
        }

        const string BaseText = "ABDICATE_DIALOG_BASE";
        const string YesBubble = "ABDICATE_YES_BUBBLE";
        const string NoBubble = "ABDICATE_NO_BUBBLE";
        const string CooldownTimeRemaining = "COOLDOWN_TIME_REMAINING";
        /// <summary>
        /// Starting at 0 makes the first Update refresh the body at once.
        /// </summary>
        float timeTillNextCooldownUpdate = 0.0f;
        MapSelectionData selectionData;
        public MapSelectionData SelectionData
        {
            get { return selectionData; }
            set { this.SetProperty(ref selectionData, value); }
        }
        
        SeatsOfPowerModelEntry modelEntry;
        public SeatsOfPowerModelEntry ModelEntry
        {
            get { return modelEntry; }
            set { this.SetProperty(ref modelEntry, value); }
        }

        private string bodyText = string.Empty;
        public string BodyText
        {
            get { return bodyText; }
            private set { SetProperty(ref bodyText, value); }
        }

        private string headerText = "Abdication";
        public string HeaderText
        {
            get { return headerText; }
            private set { SetProperty(ref headerText, value); }
        }

        private string confirmText = "Abdicate";
        public string ConfirmText
        {
            get { return confirmText; }
            private set { SetProperty(ref confirmText, value); }
        }

        private string cancelText = "Cancel";
        public string CancelText
        {
            get { return cancelText; }
            private set { SetProperty(ref cancelText, value); }
        }

        public ICommand ConfirmDialogCommand
        {
            get
            {
                // Each read of this property builds a new command.
                return new RelayCommand(arg =>
                {
                    Abdicate();
                });
            }
        }

		/// <summary>
		/// Time.time is in seconds since play started, so the comparison with the stored deadline
		/// limits refreshes to once a second.
		/// </summary>
		void Update()
		{
            if (this.timeTillNextCooldownUpdate < Time.time)
                this.UpdateBody();
		}

        public void UpdateBody()
        {
            // The next deadline is set before the null check, so a missing entry is retried a
            // second later rather than on every frame.
            this.timeTillNextCooldownUpdate = Time.time + 1.0f;
            var entry = this.ModelEntry;
            if (null == entry)
                return;

            var sb = new StringBuilder();
            sb.AppendLine(LocalizationService.Current.Get(BaseText, true));

            // During a cooldown the no line is shown; otherwise the yes line.
            sb.AppendLine(LocalizationService.Current.Get(entry.ActiveCooldown ? NoBubble : YesBubble, true));

            if (entry.ActiveCooldown)
            {
                var cooldownRemainingText = LocalizationService.Current.Get(CooldownTimeRemaining, true);
                // The localized cooldown text is used as a format string, with the formatted
                // remaining seconds as its first argument.
                sb.AppendFormat(cooldownRemainingText, TimeUtils.GetTimeString(entry.SecondsRemainingOnCooldown));
            }

            this.BodyText = sb.ToString();
        }

        public void Abdicate()
        {
            Turbine.Logging.ILogger log = LogManager.GetLogger<AbdicateDialogView>();
            var pm = PlayerModel.Current;
            // SelectionData must be set before confirming; only a null map node inside it is
            // handled with a warning.
            var mapNode = SelectionData.SelectedMapNode;
            if (null == mapNode)
            {
                log.Warn ("Tried to abdicate but no selected seat of power!");
                return;
            }

            var service = ServiceProvider.Current.GetService<SeatOfPowerServiceClient.SeatOfPowerService>();
            service.AbdicateFromSeatDeferred(pm.MyPlayer.PlayerId, 
                    pm.MapId, 
                    (long)mapNode.TypeID, 
                    mapNode.InstanceID, 
                    null).Then (
            (abdicateStatus)=>
            {
                log.Info("Abdicate success.");
                // In case belongings (known as "wealth / gold") need to be removed,
                // we'll just request a new home
                PlayerModel.Current.GetNewHome();
            }).Catch((ex)=>
            {
                log.Error("{0}", ex);
            });

            var viewService = ServiceProvider.Current.GetService<PanelViewService>();
            // The queue is cleared as soon as the request is sent, before the deferred result
            // comes back, whether it succeeds or fails.
            viewService.PanelViewQueue.ClearPanels();
        }
    }
}
