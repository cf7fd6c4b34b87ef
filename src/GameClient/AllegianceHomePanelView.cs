/*
 * Panel view for the allegiance home screen. It exposes lazily created commands to leave one's
 * liege or open the seat-of-power list, and a MyLiege property that is cleared when the liege is
 * the selected allegiance's leader. On enable it makes sure the local player is the selected
 * player, then refreshes the allegiance and its seats of power no more often than a configured
 * timeout. It also listens to the player's own allegiance so the panel pops itself once no
 * follower or liege remains; the subscription added in OnEnable is removed in OnDisable.
 */
using GameClient.Allegiance;
using GameShared;
using System;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace GameClient
{
    public class AllegianceHomePanelView : PanelView
    {
        protected ICommand leaveAllegianceCommand;

        protected ICommand findSoP;

        public ICommand LeaveAllegianceCommand
        {
            get
            {
                if (leaveAllegianceCommand == null)
                {
                    // Built on first read and cached; its can-execute check defers to the
                    // allegiance model each time it is queried.
                    leaveAllegianceCommand = new RelayCommand(delegate
                    {
                        OpenLeaveAllegiance();
                    }, (object arg) => CanLeaveAllegiance());
                }
                return leaveAllegianceCommand;
            }
        }

        public ICommand FindSoP
        {
            get
            {
                if (findSoP == null)
                {
                    findSoP = new RelayCommand(delegate
                    {
                        OpenSoPPanel();
                    });
                }
                return findSoP;
            }
        }

        private void OpenSoPPanel()
        {
            PanelOptions options = new PanelOptions
            {
                panelType = PanelType.SeatOfPowerList
            };
            PanelViewService.Current.PanelViewStack.PushPanelDeferred(options);
        }

        private AllegiancePlayer myLiege;
        public AllegiancePlayer MyLiege
        {
            get
            {
                return myLiege;
            }
            set
            {
                // A null value, a missing selected allegiance or leader, or a value whose PlayerID
                // equals the leader's all store null, so the leader is never shown as a liege.
                if (value == null || AllegianceModel.Current.SelectedAllegiance == null ||
                    AllegianceModel.Current.SelectedAllegiance.AllegianceLeader == null ||
                    value.PlayerID == AllegianceModel.Current.SelectedAllegiance.AllegianceLeader.PlayerID)
                {
                    SetProperty(ref myLiege, null, "MyLiege");
                }
                else
                {
                    SetProperty(ref myLiege, value, "MyLiege");
                }
            }
        }

        public void OpenLeaveAllegiance()
        {
            string message = LocalizationService.Current.Get("LEAVE_LIEGE_CONFIRM");
            // Only the confirm action is supplied, so the pledge is broken only after the player
            // accepts the dialog.
            DialogUtils.ConfirmDialog(message, null, null,
                LocalizationService.Current.Get("LEAVE_LIEGE"), null, null, null,
                () => { LeaveLiegeDeferred(); }, null, PanelType.ConfirmDialog);
        }

        private IPromise LeaveLiegeDeferred()
        {
            // Breaks the pledge to the current liege ID and closes the top queued panel only once
            // that promise resolves.
            return AllegianceModel.Current.BreakPledgeDeferred(AllegianceModel.Current.MyAllegiance.LiegeID).Then(delegate
            {
                PanelViewService.Current.PanelViewQueue.ClosePanel();
            });
        }

        public bool CanLeaveAllegiance()
        {
            return AllegianceModel.Current.CanLeaveAllegiance();
        }

        private DateTime nextSeatsOfPowerRefreshTime;

        private void OnEnable()
        {
            if (!PlayerModel.Current.SelectedPlayerIsMe)
            {
                // The refresh waits until the selection has switched to the local player before
                // fetching.
                PlayerModel.Current.SelectPlayerDeferred(PlayerModel.Current.MyPlayer.PlayerId).Then(delegate
                {
                    UpdateSoPs();
                });
            }
            else
            {
                UpdateSoPs();
            }
            AllegianceModel.Current.MyAllegiance.PropertyChanged += MyAllegiance_PropertyChanged;
        }

        private void OnDisable()
        {
            AllegianceModel.Current.MyAllegiance.PropertyChanged -= MyAllegiance_PropertyChanged;
        }

        private void UpdateSoPs()
        {
            // nextSeatsOfPowerRefreshTime starts at the default DateTime, so the first call
            // refreshes; later calls within SoPTimeoutRefresh seconds do nothing. With a 60-second
            // constant, for example, re-enabling 30 seconds later skips the fetch.
            DateTime now = DateTime.Now;
            if (now > nextSeatsOfPowerRefreshTime)
            {
                nextSeatsOfPowerRefreshTime = now.AddSeconds((double)StaticDataProvider.Get<GameConstantTable>().Get((long)ReservedDataID.SoPTimeoutRefresh).Value);
                AllegianceModel.Current.GetMyAllegianceDeferred();
                // The seats request starts without waiting for the own-allegiance fetch to finish.
                AllegianceModel.Current.GetAllegianceSeatsOfPowerDeferred(AllegianceModel.Current.SelectedAllegiance);
            }
        }

        private void MyAllegiance_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Every property change re-checks this; missing bannermen data, or no follower or
            // liege left, removes this panel from the stack.
            if (AllegianceModel.Current.MyAllegiance.Bannermen == null || !AllegianceModel.Current.MyAllegiance.Bannermen.HasFollowerOrLiege)
            {
                PanelViewService.Current.PanelViewStack.PopPanel();
            }
        }
    }
}
