/*
 * Keeps allegiance state for the local player and for whichever player's allegiance is currently
 * selected, and exposes it to the UI as change-notifying properties and commands. A player's data
 * comes from AllegianceService.GetPlayerDeferred and becomes an AllegiancePlayer. That player is
 * then filled from the same response with its liege chain, direct bannermen and tier. Its seats of
 * power come from a separate SeatOfPowerService request started afterward. Continuations run on
 * the injected Unity scheduler. Pledge breaking, panel opening and analytics tagging all read
 * MyAllegiance, which starts as AllegiancePlayer.Empty and is replaced and refreshed by
 * GetMyAllegianceDeferred.
 */
using AllegianceServiceClient;
using GameShared;
using SeatOfPowerServiceClient;
using System;
using System.Collections.Generic;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Turbine.WebUtils;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;

namespace GameClient.Allegiance
{
    /// <summary>
    /// Resolved through the service provider; the static Current property returns the registered
    /// instance, which other code and the analytics handler use instead of holding a reference.
    /// </summary>
    [Service]
    public class AllegianceModel : NotificationObject
    {
        private ILogger Logger = LogManager.GetLogger<AllegianceModel>();
        /// <summary>
        /// Scheduler on which the Then/Catch continuations of service requests run, so property
        /// changes and dialogs are raised from its context.
        /// </summary>
        private IUnityTaskScheduler Scheduler { get; set; }
        private IComparer<AllegianceSlot> allegianceSlotComparer;
        private GameConstant maxHierarchyHeight;
        private ICommand leaveAllegianceCommand;
        private ICommand allegiancePanelInDevelopmentCommand;
        private ICommand allegianceHomeInDevelopmentCommand;
        private AllegianceService AllegianceService { get; set; }

        public static AllegianceModel Current
        {
            get
            {
                return ServiceProvider.Current.GetRequiredService<AllegianceModel>();
            }
        }

        public IComparer<AllegianceSlot> AllegianceSlotComparer
        {
            get
            {
                if (allegianceSlotComparer == null)
                {
                    allegianceSlotComparer = new AllegianceSlotbyLordLevelComparer();
                }
                return allegianceSlotComparer;
            }
        }
        /// <summary>
        /// True when the selected player is the local player, or when the selected allegiance and
        /// the local one share the same top leader, as in a bannerman of the same allegiance.
        /// </summary>
        public bool SelectedAllegianceIsMine { get { return PlayerModel.Current.SelectedPlayerIsMe || SelectedAllegiance.AllegianceLeader.PlayerID == MyAllegiance.AllegianceLeader.PlayerID; } }

        public GameConstant MaxHierarchyHeight
        {
            get
            {
                if (maxHierarchyHeight == null)
                {
                    // Looked up once by key from the static game-constant table and cached; a null
                    // result is looked up again on the next read.
                    maxHierarchyHeight = StaticDataProvider.Get<GameConstantTable>().Get(DataID.GetOrCreate("MaxAllegianceHeight"));
                }
                return maxHierarchyHeight;
            }
        }

        /// <summary>
        /// Holds the last refresh of the local allegiance, so overlapping calls to
        /// GetMyAllegianceDeferred share one request while it is pending.
        /// </summary>
        private IPromise<AllegiancePlayer> getMyAllegiancePromise;

        private AllegiancePlayer selectedAllegiance = AllegiancePlayer.Empty;
        public AllegiancePlayer SelectedAllegiance
        {
            get
            {
                // A null backing field means "follow my own allegiance", so the selection keeps
                // pointing at MyAllegiance even after that object is replaced.
                if (selectedAllegiance == null)
                {
                    return myAllegiance; // selected AP always defaults to current player's AP.
                }
                return selectedAllegiance;
            }
            private set
            {
                // SelectedAllegianceIsMine is derived from this property, so its changing and
                // changed notifications are raised around the update for bound views to refresh it
                // too.
                RaisePropertyChanging(nameof(SelectedAllegianceIsMine));
                SetProperty(ref selectedAllegiance, value, nameof(SelectedAllegiance));
                RaisePropertyChanged(nameof(SelectedAllegianceIsMine)); 
            }
        }

        private AllegiancePlayer myAllegiance = AllegiancePlayer.Empty;
        public AllegiancePlayer MyAllegiance
        {
            get
            {
                // Only reachable if something assigns null through the public setter, because the
                // field starts as AllegiancePlayer.Empty.
                if (myAllegiance == null)
                {
                    throw new Exception("MyAllegiance Data does not have a value");
                }
                return myAllegiance;
            }
            set
            {
                SetProperty(ref myAllegiance, value, nameof(MyAllegiance));
            }
        }

        public AllegianceModel(IUnityTaskScheduler scheduler, AllegianceService allegianceService, AnalyticsManager analyticsManager)
        {
            this.Scheduler = scheduler;
            this.AllegianceService = allegianceService;
            // Stamps every outgoing analytics event that carries common fields with the local
            // allegiance leader and liege IDs.
            analyticsManager.SendingEvent += delegate (object s, AnalyticsSendEventArgs e)
            {
                // Any exception here, for example from an unset allegiance, is logged and not
                // allowed to escape the event handler.
                try
                {
                    var commonEvent = e.Event as ICommonEventData;
                    if (commonEvent != null)
                    {
                        commonEvent.allegiance_id = AllegianceModel.Current.MyAllegiance.AllegianceLeader.PlayerID.ToString();
                        commonEvent.leige_id = AllegianceModel.Current.MyAllegiance.LiegeID.ToString();
                    }
                }
                catch(Exception exception)
                {
                    Logger.Error(exception.ToString());
                }
            };
        }

        public ICommand LeaveAllegianceCommand
        {
            get
            {
                if (leaveAllegianceCommand == null)
                {
                    leaveAllegianceCommand = new PromiseCommand(
                        delegate (object arg)
                        {
                            // Passing my own liege ID makes BreakPledgeDeferred treat me as the
                            // vassal, so this leaves my current liege.
                            return BreakPledgeDeferred(MyAllegiance.LiegeID);
                        },
                        delegate (object arg)
                        {
                            return CanLeaveAllegiance();
                        }
                    );
                }
                return leaveAllegianceCommand;
            }

        }

        public ICommand AllegiancePanelInDevelopmentCommand
        {
            get
            {
                if (allegiancePanelInDevelopmentCommand == null)
                {
                    allegiancePanelInDevelopmentCommand = new RelayCommand(
                    delegate (object arg)
                    {
                        ShowAllegianceMenuPanel(false);
                    }
                , null);
                }
                return allegiancePanelInDevelopmentCommand;
            }
        }

        public ICommand AllegianceHomeInDevelopmentCommand
        {
            get
            {
                if (allegianceHomeInDevelopmentCommand == null)
                {
                    allegianceHomeInDevelopmentCommand = new RelayCommand(
                    delegate (object arg)
                    {
                        ShowAllegianceMenuPanel(true);
                    }
                , null);
                }
                return allegianceHomeInDevelopmentCommand;
            }
        }

        public bool CanLeaveAllegiance()
        {
            // Leaving is only possible when a liege is set; a player at the top of an allegiance
            // has Guid.Empty here.
            return MyAllegiance != null && !MyAllegiance.LiegeID.Equals(Guid.Empty);
        }

        public IPromise<AllegiancePlayer> GetMyAllegianceDeferred()
        {
            // Reuses the in-flight request instead of starting another while the previous one has
            // not settled.
            if(getMyAllegiancePromise != null && getMyAllegiancePromise.IsPending)
            {
                return getMyAllegiancePromise;
            }
            var myPlayerId = ServiceProvider.Current.GetRequiredService<Turbine.Mgp.Accounts.IAccountService>().PlayerId.Value;
            // If MyAllegiance still belongs to another account or is Empty, it is replaced with a
            // blank entry for the signed-in player, which the update below fills in place.
            if(!MyAllegiance.PlayerID.Equals(myPlayerId))
            {
                 MyAllegiance = new AllegiancePlayer(myPlayerId,  null, null);
            }
            getMyAllegiancePromise = UpdateAllegianceDeferred(MyAllegiance, true).Then(Scheduler, (allegiance) => {
                // The selection follows the refreshed data only if nothing was selected while
                // viewing myself, or if my own allegiance was already selected.
                if((SelectedAllegiance.PlayerID == Guid.Empty && PlayerModel.Current.SelectedPlayerIsMe)
                    || SelectedAllegiance.PlayerID == MyAllegiance.PlayerID)
                {
                    SelectedAllegiance = MyAllegiance;
                }
                return allegiance;
            });
            return getMyAllegiancePromise;
        }

        public IPromise<AllegiancePlayer> SelectAllegianceDeferred(Guid playerId, bool forceServerRefresh = false)
        {
            // Without a forced refresh, reselecting the same player returns the cached selection
            // and makes no request.
            if(!forceServerRefresh && SelectedAllegiance.PlayerID == playerId)
            {
                return Promise<AllegiancePlayer>.FromValue(SelectedAllegiance);
            }
            if(playerId.Equals(MyAllegiance.PlayerID))
            {
                // Clearing the field makes SelectedAllegiance fall back to MyAllegiance rather
                // than keeping a separate copy.
                SelectedAllegiance = null;
                return Promise<AllegiancePlayer>.FromValue(MyAllegiance);
            }
            return GetAllegianceDeferred(playerId).Then(Scheduler, (allegiance) =>
            {
                SelectedAllegiance = allegiance;
                return allegiance;
            })
            .Catch((ex) => {
                // Shows a dialog to the user and then rethrows, so callers still see the promise
                // fail.
                CreateErrorDialog("Error selecting players allegiance");
                throw ex;
             });
        }

        /// <summary>
        /// Builds a new AllegiancePlayer for any player; on failure it logs and resolves with
        /// AllegiancePlayer.Empty instead of rejecting.
        /// </summary>
        public IPromise<AllegiancePlayer> GetAllegianceDeferred(Guid playerId) {
            return AllegianceService.GetPlayerDeferred(playerId, true, true).Then(Scheduler, (response) => {
                AllegiancePlayerInfo playerInfo = response.players[playerId];
                GameShared.Player.PlayerMetadata metadata = null;
                response.metadata.Owners.TryGetValue(playerId, out metadata);
                var ap = new AllegiancePlayer(playerId, playerInfo, metadata);
                // Bannermen and tier come from the same response; seats are requested separately
                // and arrive after this promise resolves.
                FilloutAllegianceBannermen(ap, response);
                FilloutAllegianceSeatsOfPower(ap);
                return ap;
            }).Catch(Scheduler, (ex) => {
                Logger.Warn("Failed to get player: \n{0}", ex);
                return AllegiancePlayer.Empty;
            });
        }

        /// <summary>
        /// Refreshes the given object in place rather than creating a new one, so existing
        /// references and bindings see the new data. On failure the same object is returned
        /// unchanged.
        /// </summary>
        public IPromise<AllegiancePlayer> UpdateAllegianceDeferred(AllegiancePlayer allegiancePlayer, bool getSeats = true)
        {
            return AllegianceService.GetPlayerDeferred(allegiancePlayer.PlayerID, true, true).Then(Scheduler, (response) => {
                AllegiancePlayerInfo playerInfo = response.players[allegiancePlayer.PlayerID];
                allegiancePlayer.PlayerInfo = playerInfo;
                GameShared.Player.PlayerMetadata metadata = null;
                // Metadata is only applied when the response has an entry for this player;
                // otherwise the player's previous metadata stays.
                if(response.metadata.Owners.TryGetValue(allegiancePlayer.PlayerID, out metadata)) {
                    allegiancePlayer.UpdateWithMetadata(metadata);
                }
                FilloutAllegianceBannermen(allegiancePlayer, response);
                if(getSeats) 
                {
                    FilloutAllegianceSeatsOfPower(allegiancePlayer);
                }
                return allegiancePlayer;
            }).Catch(Scheduler, (ex) => {
                Logger.Warn("Failed to get player: \n{0}", ex);
                return allegiancePlayer;
            });
        }

        /// <summary>
        /// Returns only the raw seat list for a player on the local player's current map; failures
        /// are rethrown wrapped with a message.
        /// </summary>
        private IPromise<NotifyList<SeatOfPowerServiceClient.SeatOfPowerObject>> GetAllegianceSeatsOfPowerDeferred(Guid playerId)
        {
            var seatOfPowerService = ServiceProvider.Current.GetRequiredService<SeatOfPowerService>();
            var playerModel = ServiceProvider.Current.GetRequiredService<PlayerModel>();

            return seatOfPowerService.GetSeatsOfPowerDeferred(
                mapID: (int)playerModel.MapId,
                playerId: playerId
                ).Then(Scheduler, (resp) =>
                {
                    return new NotifyList<SeatOfPowerObject>(resp.seatsOfPower.Values);
                }).Catch(Scheduler, (ex) =>
                {
                    throw new Exception(String.Format("Get Seats of Power Failed: {0}", ex));
                });
        }

        /// <summary>
        /// Public variant that also stores the seats on the given player before resolving with
        /// them.
        /// </summary>
        public IPromise<AllegianceSeats> GetAllegianceSeatsOfPowerDeferred(AllegiancePlayer allegiancePlayer)
        {
            var seatOfPowerService = ServiceProvider.Current.GetRequiredService<SeatOfPowerService>();
            var playerModel = ServiceProvider.Current.GetRequiredService<PlayerModel>();

            return seatOfPowerService.GetSeatsOfPowerDeferred(
                mapID: (int)playerModel.MapId,
                playerId: allegiancePlayer.PlayerID
                ).Then(Scheduler, (resp) =>
                {
                    var seats = new AllegianceSeats(new NotifyList<SeatOfPowerObject>(resp.seatsOfPower.Values));
                    allegiancePlayer.Seats = seats;
                    return seats;
                }).Catch(Scheduler, (ex) =>
                {
                    throw new Exception(String.Format("Get Seats of Power Failed: {0}", ex));
                });
        }

        public IPromise BreakPledgeDeferred(Guid? playerId)
        {
            // Returns null rather than a promise when no ID is given, so callers must check before
            // chaining.
            if(!playerId.HasValue)
            {
               return null;
            }
            Guid liege = (playerId == MyAllegiance.LiegeID) ? playerId.Value : MyAllegiance.PlayerID;
            Guid vassal = ( liege == MyAllegiance.PlayerID) ? playerId.Value : MyAllegiance.PlayerID;

            return AllegianceService.BreakPledgeDeferred(vassal, liege)
                .Then(Scheduler, (response) => 
                {
                    global::AnalyticEventUtils.AlleigancePledgeBreak(vassal, liege, playerId.Value);
                    string cookieText = LocalizationService.Current.Get("BREAK_PLEDGE_SUCCESS");
                    CreateCookie(cookieText);
                // Refreshes my allegiance without waiting, so the hierarchy and selection update
                // once the server responds.
                GetMyAllegianceDeferred();
                    }).Catch(Scheduler, (ex) => 
                    {
                        // Only allegiance-specific failures carry a status; any other exception
                        // shows the generic error.
                        var castEx = ex as GameException<AllegianceService.BreakPledgeStatus>;
                        if (castEx == null)
                        {
                            CreateCookie(LocalizationService.Current.Get("BREAK_PLEDGE_ERROR"));
                            return;
                        }
                        switch (castEx.status)
                        {
                            // A cooldown gets its own wait message; every other status shows the
                            // generic error.
                            case AllegianceService.BreakPledgeStatus.Cooldown:
                                string waitCookieText = LocalizationService.Current.Get("BREAK_PLEDGE_WAIT");
                                CreateCookie(waitCookieText);
                                break;
                            default:
                                string errorCookieText = LocalizationService.Current.Get("BREAK_PLEDGE_ERROR");
                                CreateCookie(errorCookieText);
                                break;
                        }
                    });
        }

        /// <summary>
        /// Time of the last seat-of-power request, used to throttle refreshes of the local player's
        /// seats.
        /// </summary>
        private DateTime myLastSoPUpdate = DateTime.MinValue;

        private void FilloutAllegianceSeatsOfPower(AllegiancePlayer allegiancePlayer)
        {
            if (allegiancePlayer.PlayerID == PlayerModel.Current.MyPlayer.PlayerId)
            {
                // throttle refreshes of my own seats.
                if ((DateTime.Now - myLastSoPUpdate).TotalSeconds < 60)
                {
                    return;
                }
            }
            // The timestamp is updated for every player fetched, so fetching another player's
            // seats also delays the next refresh of my own.
            myLastSoPUpdate = DateTime.Now;

            // Fire-and-forget: the player's Seats are replaced when the request completes, and
            // failures are only logged.
            GetAllegianceSeatsOfPowerDeferred(allegiancePlayer.PlayerID).Then((seatList) =>
            {
                allegiancePlayer.Seats = new AllegianceSeats(seatList);

            }).Catch((ex) =>
            {
                Logger.Error("Failed to get Allegiance SoP List\n{0}", ex);
            });
        }

        private void FilloutAllegianceBannermen(AllegiancePlayer allegiancePlayer, GetPlayerResponse response)
        {
            // Walks the liege chain upward through the response until a player has no liege,
            // collecting the nearest liege first.
            NotifyList<AllegiancePlayer> ap_line = new NotifyList<AllegiancePlayer>();
            Guid liegeId = allegiancePlayer.PlayerInfo.LiegeID;
            while (liegeId != Guid.Empty)
            {
                GameShared.Player.PlayerMetadata metadata = null;
                response.metadata.Owners.TryGetValue(liegeId, out metadata);
                AllegiancePlayer ap = new AllegiancePlayer(liegeId, response.players[liegeId], metadata);
                ap_line.Add(ap);
                liegeId = response.players[liegeId].LiegeID;
            }
            // Tier counts positions from the top of the chain. With liege L1 whose liege is L2,
            // and L2 has none, the chain is [L1, L2], the player is tier 3, L1 is 2, L2 is 1, and
            // direct bannermen are 4.
            allegiancePlayer.Tier = ap_line.Count + 1;

            //getting their parent if they have one
            AllegiancePlayer parentAP = ap_line.Count > 0 ? ap_line[0] : null;

            for (int i = 0; i < ap_line.Count; i++)
            {
                AllegiancePlayer ap = ap_line[i];
                ap.Tier = allegiancePlayer.Tier - (1 + i);
            }

            NotifyList<AllegiancePlayer> directBannermen_list = new NotifyList<AllegiancePlayer>();
            // Direct bannermen are every player in the response whose liege is this player; a
            // failure on one entry is logged and that entry is skipped.
            foreach (var bannerman in response.players)
            {
                try
                {
                    if (bannerman.Value.LiegeID == allegiancePlayer.PlayerID)
                    {
                        GameShared.Player.PlayerMetadata metadata = null;
                        response.metadata.Owners.TryGetValue(bannerman.Key, out metadata);
                        AllegiancePlayer banner_AP = new AllegiancePlayer(bannerman.Key, bannerman.Value, metadata);
                        banner_AP.Tier = allegiancePlayer.Tier + 1;
                        directBannermen_list.Add(banner_AP);
                    }
                }
                catch (Exception e)
                {
                    Logger.Warn("{0}", e);
                }
            }
            // if no higher or lower line its a 0 tier for bannermen;
            if (ap_line.Count == 0 && directBannermen_list.Count == 0)
            {
                allegiancePlayer.Tier = 0;
            }
            AllegiancePlayerBannermen ap_bannerMen = new AllegiancePlayerBannermen(allegiancePlayer.PlayerInfo, parentAP, ap_line, directBannermen_list);
            allegiancePlayer.Bannermen = ap_bannerMen;
        }

        private void ShowAllegianceMenuPanel(bool homeMenu)
        {
            PanelViewStack panelViewStack = ServiceProvider.Current.GetService<PanelViewService>().PanelViewStack;
            // The home command opens the ALLEGIANCE panel, and the other command opens
            // ALLEGIANCE_PANEL.
            PanelType panelType = (homeMenu ? PanelType.ALLEGIANCE : PanelType.ALLEGIANCE_PANEL);
            // While the allegiance feature flag is off in this environment, a coming-soon dialog
            // is shown and no panel opens.
            if (!RipcordModel.Current.IsRipcordEnabledForCurrentEnvironment("ripcord_Allegiance"))
            {
                var mssgText = LocalizationService.Current.Get("ALLEGIANCE_COMING_SOON");
                var title = LocalizationService.Current.Get("COMING_SOON");
                DialogUtils.InfoDialog(mssgText, null, null, null, title);
                return;
            }

            // Points the selection at my own allegiance before opening the panel; the push does
            // not wait for this promise.
            SelectAllegianceDeferred(MyAllegiance.PlayerID);
            panelViewStack.PushPanelDeferred(new PanelOptions() { panelType = panelType } );
        }

        /// <summary>
        /// The checks run in order: an empty ID is neutral, my own ID is mine, a different
        /// allegiance leader is enemy, and anyone else under my leader is friendly.
        /// </summary>
        public AlignmentToPlayer GetRelationshipToMyPlayer(Guid otherID, Guid otherAllegianceID)
        {
            if (otherID == Guid.Empty)
            {
                return AlignmentToPlayer.Neutral;
            }
            else if (otherID == MyAllegiance.PlayerID)
            {
                return AlignmentToPlayer.Mine;
            }
            else if (otherAllegianceID != MyAllegiance.AllegianceLeader.PlayerID)
            {
                return AlignmentToPlayer.Enemy;
            }
            else
            {
                return AlignmentToPlayer.Friendly;
            }
        }

        private void CreateErrorDialog(string message)
        {
            DialogUtils.InfoDialog(message, null, null, null, null);
        }

        /// <summary>
        /// Shows a slow toast message under the localized allegiance category.
        /// </summary>
        private void CreateCookie(string message)
        {
            DialogUtils.CreateCookie(
                LocalizationService.Current.Get("CATEGORY_ALLEGIANCE"),
                message,
                DialogUtils.CookieType.SLOW);
        }
    }
}
