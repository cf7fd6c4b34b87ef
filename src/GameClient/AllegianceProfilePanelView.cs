/*
 * Profile panel for a selected allegiance, showing its member count and its seats of power.
 * Assigning AllegianceSoPList rebuilds AllegianceSoPModelList from SeatsOfPowerModel entries and
 * updates SoPCount. Assigning SelectedAllegiance raises change notices for Members and
 * AllegianceSoPList. OnEnable asks AllegianceModel to fetch the selected allegiance's seats, at
 * most once per timeout read from the game constant table.
 */
using Turbine;
using System;
using Turbine.Collections;
using GameClient.Allegiance;
using Turbine.Json;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Bindings;
using UnityEngine;
using SeatOfPowerServiceClient;
using GameShared;
using GameClient.SeatsOfPower;

namespace GameClient
{
    public class AllegianceProfilePanelView : PanelView
    {
        /// <summary>
        /// The member this view currently represents
        /// </summary>
        AllegiancePlayer selectedAllegiance = AllegiancePlayer.Empty;

        /// <summary>
        /// Starts as an empty list, not null, so bindings have a list before any data arrives.
        /// </summary>
        NotifyList<SeatOfPowerObject> allegianceSoPList = new NotifyList<SeatOfPowerObject>();
        /// <summary>
        /// One instance lasts for the panel's lifetime; UpdateSoPModelList clears and refills it
        /// rather than replacing it.
        /// </summary>
        NotifyList<SeatsOfPowerModelEntry> allegianceSoPModelList = new NotifyList<SeatsOfPowerModelEntry>();
        int sopCount = 0;
        /// <summary>
        /// The default DateTime is the minimum value, so the first OnEnable always fetches.
        /// </summary>
        DateTime nextSeatsOfPowerRefreshTime;

        public AllegianceProfilePanelView() : base(){ }

        public AllegiancePlayer SelectedAllegiance
        {
            get
            {
                return this.selectedAllegiance;
            }
            set
            {
                if (SetProperty(ref selectedAllegiance, value, "SelectedAllegiance"))
                {
                    // Members has no backing field, so its change has to be announced here.
                    RaisePropertyChanged("Members");
                    RaisePropertyChanged("AllegianceSoPList");
                }
            }
        }

        public int Members
        {
            get
            {
               // Counts the leader's followers plus the leader: 4 followers give 5, and missing
               // leader data gives 1.
               int followers = 0;
                if (SelectedAllegiance != null && SelectedAllegiance.AllegianceLeader != null)
                {
                    followers = SelectedAllegiance.AllegianceLeader.Followers;
                }
                return (followers + 1);  //include the allegiance leader
            }
        }

        public NotifyList<SeatOfPowerObject> AllegianceSoPList
        {
            get
            {
                return allegianceSoPList;
            }
            set
            {
                // Only a different list triggers a rebuild of the model entries.
                if (SetProperty(ref allegianceSoPList, value, "AllegianceSoPList"))
                {
                    UpdateSoPModelList();
                }
            }
        }

        public NotifyList<SeatsOfPowerModelEntry> AllegianceSoPModelList
        {
            get
            {
                return allegianceSoPModelList;
            }
            set
            {
                SetProperty(ref allegianceSoPModelList, value, "AllegianceSoPModelList");
            }
        }

        public int SoPCount
        {
            get
            {
                return sopCount;
            }
            set
            {
                SetProperty(ref sopCount, value, "SoPCount");
            }
        }

        /// <summary>
        /// Unity calls this on each enable. With a timeout value of 30, reopening the panel within
        /// 30 seconds of the last fetch skips the request.
        /// </summary>
        void OnEnable()
        {
            DateTime now = DateTime.Now;
            if (now > nextSeatsOfPowerRefreshTime)
            {
                double timeoutSeconds = (double)StaticDataProvider.Get<GameConstantTable>().Get((long)ReservedDataID.SoPTimeoutRefresh).Value;
                // The next allowed time is set before the request goes out, so enabling again
                // while it is pending does not request again.
                nextSeatsOfPowerRefreshTime = now.AddSeconds(timeoutSeconds);
                AllegianceModel.Current.GetAllegianceSeatsOfPowerDeferred(AllegianceModel.Current.SelectedAllegiance);
            }
        }

        void UpdateSoPModelList()
        {
            // A null list leaves the previous entries and SoPCount untouched.
            if (allegianceSoPList == null) { return; }
            SeatsOfPowerModel model = SeatsOfPowerModel.Current;
            allegianceSoPModelList.Clear();
            foreach (var sopObject in allegianceSoPList)
            {
                try
                {
                    SeatsOfPowerModelEntry entry = model.GetOrCreateEntry(sopObject.ID);

                    entry.UpdateFromCache(sopObject);

                    allegianceSoPModelList.Add(entry);
                }
                catch (Exception ex)
                {
                    // A failing seat is logged and left out, so SoPCount counts only the seats
                    // that were added.
                    Logger.Error("Error Updating Allegiance owned Seats of power\n {0}", ex);
                }
            }
            SoPCount = allegianceSoPModelList.Count;
        }
    }
}
