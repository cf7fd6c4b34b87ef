/*
 * Two Unity components for assigning allegiance titles. TitleAssignmentButton locks its Button
 * while a reassignment cooldown runs and shows a localized countdown. Setting CooldownExpiry wakes
 * the component, Update refreshes the label about once a second, and the component disables itself
 * once the cooldown has passed. TitleView works out which title a player holds from a list of
 * seats of power, either as a seat's owner or as a holder of a title awarded from a seat, and
 * shows or hides a child object depending on whether one was found. Its command opens a title info
 * dialog for that title.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using Turbine.Unity;
using Turbine.Collections;
using GameClient.Allegiance;
using GameShared;
using Turbine.ComponentModel;

namespace GameClient
{
	public class TitleAssignmentButton : NotificationMonoBehaviour
	{
		/// <summary>
		/// Active only while the cooldown is running.
		/// </summary>
		[SerializeField]
		private GameObject coolDownContainer;
        private Button button;

		public Text cooldownLabel;

        /// <summary>
        /// Seconds until the next Refresh from Update. Refresh resets it to 1.
        /// </summary>
        float timer;

        /// <summary>
        /// DateTime.MinValue is earlier than any current time, so a new button starts out of
        /// cooldown.
        /// </summary>
        private DateTime cooldownExpiry = DateTime.MinValue;
        public DateTime CooldownExpiry
        {
            get
            {
                return cooldownExpiry;
            }
            // Setting any value, even an unchanged one, re-enables the component so that Update
            // runs again. It also refreshes at once rather than waiting for the timer.
            set
            {
                SetProperty(ref cooldownExpiry, value);
                enabled = true;
                Refresh();
            }
        }

        public Button Button
        {
            get
            {
                // The Button is looked up on the same GameObject once and then cached.
                if(button == null)
                {
                    button = GetComponent<Button>();
                }
                return button;
            }
        }

        /// <summary>
        /// Runs only while the component is enabled. Refresh disables it when the cooldown ends,
        /// which stops this per-frame countdown.
        /// </summary>
        private void Update()
        {
            timer -= Time.deltaTime;
            if (timer <= 0)
            {
                Refresh();
            }
        }

        private void Refresh()
        {
            timer = 1;
            if (cooldownExpiry > DateTimeService.Current.UtcNow)
            {
                Button.interactable = false;

                // For example, 90.7 seconds left is cast to 90 before conversion, so the label
                // shows whole seconds, rounded down.
                TimeSpan timeLeft = cooldownExpiry - DateTimeService.Current.UtcNow;
                coolDownContainer.SetActive(true);

                IntToTimeStringConverter converter = new IntToTimeStringConverter();
                cooldownLabel.text = string.Format("{0}: {1}", LocalizationService.Current.Get("CAN_REASSIGN_IN", true), converter.Convert((int)timeLeft.TotalSeconds, null, null, null).ToString());
                return;
            }

            // The cooldown has passed: the button is unlocked and the component turns itself off
            // until CooldownExpiry is set again.
            Button.interactable = true;
            coolDownContainer.SetActive(false);
            this.enabled = false;
        }
    }


	public class TitleView : NotificationMonoBehaviour
	{
        AllegiancePlayer player;
        NotifyList<SeatOfPowerServiceClient.SeatOfPowerObject> seatList;
        TitleMetadata playerTitle;
        private string friendlyTitle = string.Empty;

        [SerializeField]
		private GameObject disableChild;

        public AllegiancePlayer Player
        {
            get
            {
                return player;
            }
            set
            {
                // Refresh runs only when SetProperty reports a change, so assigning the same
                // player again does nothing.
                if(SetProperty(ref player, value))
                {
                    Refresh();
                }
            }
        }

        public string FriendlyTitle
        {
            get
            {
                return friendlyTitle;
            }
            set
            {
                SetProperty(ref friendlyTitle, value);
            }
        }

        public NotifyList<SeatOfPowerServiceClient.SeatOfPowerObject> SeatList
        {
            get
            {
                return seatList;
            }
            set
            {
                if (SetProperty(ref seatList, value))
                {
                    Refresh();
                }
            }
        }

        public TitleMetadata PlayerTitle
        {
            get
            {
                return playerTitle;
            }
            set
            {
                SetProperty(ref playerTitle, value);
            }
        }

        /// <summary>
        /// Recomputes the title each time the object becomes active, in addition to the recompute
        /// in the setters.
        /// </summary>
        private void OnEnable()
        {
            Refresh();
        }

        private void Refresh()
        {
            // Cleared first so that a missing player or seat list leaves no title, which also
            // hides disableChild below.
            PlayerTitle = null;
            if (player != null && seatList != null)
            {
  
                // findout if player owns title
                TitleMetadataTable table = StaticDataProvider.Get<TitleMetadataTable>();
                TitleMetadata title = null;
                for (int i = 0; i < seatList.Count; i++)
                {
                    var sop = seatList[i];
                    // A seat with no owner is skipped entirely, including any titles listed on it.
                    if(sop.Owner == null)
                    {
                        continue;
                    }
                    // The player owns this SoP 
                    if (sop.Owner.PlayerID.Equals(player.PlayerID))  
                    {
                        // The player owns this seat, so the title is the seat's OwnerTitle from
                        // static data, and the search over seats stops.
                        SeatOfPowerTable sopTable = StaticDataProvider.Get<SeatOfPowerTable>();
                        SeatOfPowerMetadata sopMetadata = sopTable.Get(sop.ID.ID);
                        DataID ownerTitle = sopMetadata.OwnerTitle;
                        title = table.Get(ownerTitle.ID);
                        break;
                    }
                    // The player has awarded a lower title and owns that instead 
                    if(sop.Titles == null)
                    {
                        continue;   // Sometimes the titles sent do not have actual titles!
                    }                   
                    // This break leaves only the inner loop, so later seats are still checked and
                    // a later match replaces title.
                    for(int ctitle = 0; ctitle < sop.Titles.Count; ctitle++)
                    {
                        var titleInfo = sop.Titles[ctitle];
                        if (titleInfo.PlayerID.Equals(player.PlayerID))
                        {
                            title = table.Get(titleInfo.titleDef.ID);
                            break;
                        }
                    }
                }

                PlayerTitle = title;

                if (PlayerTitle != null)
                {
                    // FriendlyTitle takes the raw name from the metadata, chosen by
                    // UsesFemaleTitles. When no title is found it keeps its previous value.
                    this.FriendlyTitle = Player.PlayerAvatar.UsesFemaleTitles ? PlayerTitle.FriendlyFemaleName : PlayerTitle.FriendlyMaleName;
                }          
            }

            if (disableChild != null)
            {
                if(PlayerTitle == null)
                {
                    disableChild.SetActive(false);
                }
                else
                {
                    disableChild.SetActive(true);
                }
            }
        }

        ICommand showTitleInfoCommand;
        public ICommand ShowTitleInfoCommand
        {
            get
            {
                if (showTitleInfoCommand == null)
                {
                    // Created on first access and reused after that. The command argument is
                    // ignored.
                    showTitleInfoCommand = new RelayCommand((arg) =>
                    {
                        ShowTitleInfo();
                    });
                }

                return showTitleInfoCommand;
            }
        }

        private void ShowTitleInfo()
        {
            PanelOptions info = new PanelOptions();
            info.panelType = PanelType.TitleInfoDialog;
            // The dialog is built from the DID of the title found by the last Refresh.
            info.DataContext = new SeatOfPowerDetailTitleManager(PlayerTitle.DID);
            PanelViewService.Current.PanelViewQueue.EnqueuePanel(info);
        }
	}
}
