/*
 * Panel for acting on an allegiance member: assigning or removing a title, leaving a liege, or
 * dismissing a follower. Each action is a lazily created command whose argument is the target
 * player's Guid, and the enable checks read the local player's allegiance and seats from
 * AllegianceModel. Leaving and dismissing first show a confirm dialog and return a promise that
 * succeeds on cancel as well as on a completed request, and fails only when the request fails.
 * Removing a title calls the seat-of-power service directly and refreshes the allegiance
 * afterwards.
 */
using System;
using AllegianceServiceClient;
using GameClient.Allegiance;
using GameClient.Error;
using SeatOfPowerServiceClient;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using UnityEngine;
using GameShared.Error;
using GameShared;

namespace GameClient
{
	public class AllegiancePlayerActionPanelView : PanelView
	{
		public 	AllegiancePlayerActionPanelView()
		{
		}

		//============================ private values
		private	ICommand		assignTitleCommand;
		private	ICommand		leaveLiegeCommand;
		private	ICommand		kickFollowerCommand;
		private	ICommand		removeTitleCommand;

		public	SeatOfPowerService				SoPService
		{
			get { return ServiceProvider.Current.GetRequiredService<SeatOfPowerService>(); }
		}
		
		public	IUnityTaskScheduler				TaskScheduler
		{
			get { return ServiceProvider.Current.GetService<IUnityTaskScheduler>(); }
		}
		
		public	ICommand						AssignTitleCommand
		{
			get
			{
				if (assignTitleCommand == null)
				{
					// Executing ignores the argument; the command is enabled only when the local
					// player owns a seat and the target does not.
					assignTitleCommand = new RelayCommand(arg =>
					{
						ShowTitleSelectionDialog();
					}, arg =>
					{
						return CanExecuteAssignTitleCommand((Guid) arg);
					});
				}
				return assignTitleCommand;
			}
		}
		
		public	ICommand						LeaveLiegeCommand
		{
			get
			{
				if (leaveLiegeCommand == null)
				{
					// Enabled only when the argument equals the local player's current liege id.
					leaveLiegeCommand = new PromiseCommand(arg =>
					{
						return LeaveLiegeDialogDeferred((Guid) arg);
					}, arg =>
					{
						return CanLeaveLiege((Guid) arg);
					});
				}
				return leaveLiegeCommand;
			}
		}
		
		public	ICommand						KickFollowerCommand
		{
			get
			{
				if (kickFollowerCommand == null)
				{
					// Created without an enable check, so it is never disabled by this panel.
					kickFollowerCommand = new PromiseCommand(arg =>
					{
						return KickFollowerDialogDeferred((Guid) arg);
					});
				}
				return kickFollowerCommand;
			}
		}
		
		public	ICommand						RemoveTitleCommand
		{
			get
			{
				if(removeTitleCommand == null)
				{
					removeTitleCommand = new PromiseCommand(arg =>
					{
						return RemoveTitleDeferred((Guid) arg);
					}, arg =>
					{
						return CanExecuteRemoveTitleCommand((Guid) arg);
					});
				}
				return removeTitleCommand;

			}
		}

		//============================== private methods
		private	bool		CanExecuteAssignTitleCommand(Guid playerId)
		{
			return IsPlayerOwnerOfSeatOfPower() && NotOwnerOfSeatOfPower(playerId);
		}

		private void	ShowTitleSelectionDialog()
		{
			PanelOptions options = new PanelOptions();
			options.panelType = PanelType.AllegiancePlayerSetTitleDialog;
			// Passes on this panel's bound DataContext so the title dialog acts on the same
			// player; the dialog is queued before this panel closes.
			options.DataContext = GetComponent<Turbine.Unity.Bindings.Bindings>().DataContext;
			PanelViewService.Current.PanelViewQueue.EnqueuePanel(options);
			PanelViewService.Current.PanelViewQueue.ClosePanel();
		}
		
		
		/// <summary>
		/// Closes this panel, then shows the confirm. Confirm resolves with LeaveLiegeDeferred's
		/// outcome, cancel succeeds, and a synchronous throw fails the promise.
		/// </summary>
		private	IPromise			LeaveLiegeDialogDeferred(Guid playerID)
		{
			PanelViewService.Current.PanelViewQueue.ClosePanel();
			Deferred deferred = new Deferred();
			string description = LocalizationService.Current.Get("LEAVE_LIEGE_CONFIRM");
			DialogUtils.ConfirmDialog(description, 
				null, 
				null, 
				LocalizationService.Current.Get("LEAVE_LIEGE"), 
				null, 
				null, 
				null, 
				() =>
				{
					try
					{
						// Always gets null on success and the exception on failure, mapping both
						// outcomes onto the outer deferred.
						LeaveLiegeDeferred(playerID).Always((ex) =>
						{
							if (ex == null)
							{
								deferred.Succeed();
							}
							else
							{
								deferred.Fail(ex);
							}
						});
					}
					catch(Exception e)
					{
						deferred.Fail(e);
					}
				}, 
				() =>
				{
					deferred.Succeed();
				},
				PanelType.ConfirmDialog);

			return deferred.Promise;
		}
		
		private	IPromise				LeaveLiegeDeferred(Guid liegeId)
		{
			// On success the panel queue closes its current panel once more.
			return AllegianceModel.Current.BreakPledgeDeferred(liegeId)
				.Then(() =>
				{
					PanelViewService.Current.PanelViewQueue.ClosePanel();
				});
		}
		
		private	IPromise	KickFollowerDialogDeferred(Guid playerID)
		{
			PanelViewService.Current.PanelViewQueue.ClosePanel();
			Deferred deferred = new Deferred();

			string		description = LocalizationService.Current.Get("KICK_FOLLOWER_CONFIRM");
			DialogUtils.ConfirmDialog(description, 
				null, 
				null, 
				LocalizationService.Current.Get("KICK"), 
				null, 
				null, 
				null, 
				() => // confirm
				{
					try
					{
						// Uses Then/Catch rather than Always, with the same success/failure
						// mapping as leaving.
						KickFollowerDeferred(playerID).Then(() =>
						{
							deferred.Succeed();
						}).Catch((exception) =>
						{
							deferred.Fail(exception);
						});
					}
					catch(Exception e)
					{
						deferred.Fail(e);
					}
				},
				() => // cancel
				{
					deferred.Succeed();
				},
				PanelType.ConfirmDialog);

			return deferred.Promise;
		}

		private	IPromise	KickFollowerDeferred(Guid followerId)
		{
			// Same model call as leaving a liege, here with the follower's id.
			return AllegianceModel.Current.BreakPledgeDeferred(followerId)
				.Then(() =>
				{
					PanelViewService.Current.PanelViewQueue.ClosePanel();
				});
		}

		private	bool		CanLeaveLiege(Guid liegeId)
		{
			return AllegianceModel.Current.MyAllegiance.LiegeID.Equals(liegeId);
		}

		private	IPromise	RemoveTitleDeferred(Guid playerId)
		{
		    Guid liegeId  = playerId;

		    // For the local player, the seat is looked up under their liege's id; for anyone else,
		    // the target's own id is used as the seat owner.
		    if (playerId == ServiceProvider.Current.GetRequiredService<PlayerModel>().MyPlayer.PlayerId)
		    {
		        liegeId = AllegianceModel.Current.MyAllegiance.LiegeID;
		    }

            var seatOfPowerObject = AllegianceModel.Current.MyAllegiance
                .GetPlayerOwnedSeatOfPower(liegeId);

            var titleInfo = GetTitleOwnedByPlayer(playerId);
			// Expects both the title and the seat to exist for these ids, as
			// CanExecuteRemoveTitleCommand checks; both are dereferenced directly.
			DataID titleId = titleInfo.titleDef;
			DataID seatId = seatOfPowerObject.ID;
            PanelViewService.Current.PanelViewQueue.ClosePanel();
			return SoPService.RemoveTitleDeferred(playerId, titleId, seatId)
				.Then(TaskScheduler, status =>
				{
					AnalyticEventUtils.RemoveTitle(seatId, playerId, titleId);
					AllegianceModel.Current.GetMyAllegianceDeferred()
						.Then(allegiance =>
						{
							// The command's enabled state is re-evaluated only once the refreshed
							// allegiance arrives.
							removeTitleCommand.SafeUpdate();
						});
					DialogUtils.InfoDialog(LocalizationService.Current.Get("TITLE_REMOVED"), null);
				})
				.Catch<Exception>(ex => {
					// Service status failures go through the generic notification handler; any
					// other exception shows the unknown-error dialog.
					GameShared.GameException<SeatOfPowerService.RemoveTitleStatus> gex = ex as GameShared.GameException<SeatOfPowerService.RemoveTitleStatus>; 
	                if(gex != null)
	                {
	                    gex.AsGenericNotificationError().Handle();
	                }
					else
		                DialogUtils.UnkownErrorDialog(null);
				});
		}

		private	bool		CanExecuteRemoveTitleCommand(Guid targetPlayerId)
		{
			return IsPlayerTitleOwner(targetPlayerId);
		}
		
		private SeatOfPowerObject.TitleInfo GetTitleOwnedByPlayer(Guid playerId)
		{
		    // Uses the same seat-owner rule as RemoveTitleDeferred, then returns the first title
		    // held by the target, or null when there is no seat, no title list, or no match.
		    Guid liegeId  = playerId;
		    if (playerId == ServiceProvider.Current.GetRequiredService<PlayerModel>().MyPlayer.PlayerId)
		    {
		        liegeId = AllegianceModel.Current.MyAllegiance.LiegeID;
		    }

            var seatOfPowerObject = AllegianceModel.Current.MyAllegiance
                .GetPlayerOwnedSeatOfPower(liegeId);

			if (seatOfPowerObject == null || seatOfPowerObject.Titles == null)
				return null;

			for (var i = 0; i < seatOfPowerObject.Titles.Count; i++)
			{
				if (seatOfPowerObject.Titles[i].PlayerID.Equals(playerId))
				{
					return seatOfPowerObject.Titles[i];
				}
			}
			return null;
		}
		
		
		private	bool	IsPlayerOwnerOfSeatOfPower()
		{
			return AllegianceModel.Current.MyAllegiance.GetPlayerOwnedSeatOfPower(PlayerModel.Current.MyPlayer.PlayerId) != null;
		}

		private	bool	NotOwnerOfSeatOfPower(Guid playerId)
		{
            // True when the target owns no seat, so seat owners can't be offered a title.
            if (AllegianceModel.Current.MyAllegiance.GetPlayerOwnedSeatOfPower(playerId) != null)
                return false;
            return true;
		}

		private bool	IsPlayerTitleOwner(Guid playerId)
		{
			return GetTitleOwnedByPlayer(playerId) != null;
		}

		public override void WillShow()
		{
			base.WillShow();
			// Re-evaluates the two commands whose enable state depends on seats and titles each
			// time the panel is about to show.
			assignTitleCommand.SafeUpdate();		
			removeTitleCommand.SafeUpdate();
		}

		public override void DidShow()
		{
			base.DidShow();
			Logger.Debug("Allegiance Panel: Did Show().");
		}
	}
}
