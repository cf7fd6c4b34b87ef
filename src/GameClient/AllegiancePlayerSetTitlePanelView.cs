/*
 * Panel through which a seat-owning player bestows one of the titles their seat allows onto
 * another player, identified by PlayerID and PlayerName. UpdateBestowableTitles reads the owned
 * seat's allowed title IDs from static data and pairs each one with its current holder state to
 * fill Titles. It runs on WillShow and on the first read of Titles. AssignTitleCommand refuses
 * titles still in cooldown and sends the choice to SeatOfPowerService. Once the request completes,
 * it refreshes the allegiance, reports the outcome and closes the panel.
 */
using System;
using System.Collections.Generic;

using SeatOfPowerServiceClient;
using GameShared;
using GameClient.Allegiance;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using GameShared.Error;

namespace GameClient
{
	public class AllegiancePlayerSetTitlePanelView : PanelView
	{
		private List<AssignableTitle> titles;
		private string playerName;
		private Guid playerId;

		private ICommand assignTitleCommand;

		public AllegiancePlayerSetTitlePanelView() : base()
		{
		}

		/// <summary>
		/// The service is resolved from the provider on every access rather than stored.
		/// </summary>
		public SeatOfPowerService SoPService
		{
			get
			{
				return Turbine.ServiceProvider.Current.GetRequiredService<SeatOfPowerService>();
			}
		}

		/// <summary>
		/// The success continuation of a title assignment runs on this scheduler.
		/// </summary>
		public Turbine.Threading.Tasks.IUnityTaskScheduler TaskScheduler
		{
			get
			{
				return Turbine.ServiceProvider.Current.GetService<Turbine.Threading.Tasks.IUnityTaskScheduler>();
			}
		}

		public List<AssignableTitle> Titles
		{
			get
			{
				// The first read builds the list. If the player owns no seat, the list stays null
				// and each later read tries again.
				if (titles == null)
				{
					UpdateBestowableTitles();
				}

				return titles;
			}

			set
			{
				SetProperty(ref titles, value, "Titles");
			}
		}

		/// <summary>
		/// Returns the Titles of the first seat in MyAllegiance whose owner is the local player, or
		/// null if there is none.
		/// </summary>
		private List<SeatOfPowerObject.TitleInfo> GetSoPTitleInfoList()
		{
			var allegiance = AllegianceModel.Current.MyAllegiance;

			// look for the player's SOP title
			foreach (var matchingSeat in allegiance.Seats.SeatList)
			{
				if (matchingSeat.Owner.PlayerID.Equals(PlayerModel.Current.MyPlayer.PlayerId))
				{
					return matchingSeat.Titles;
				}
			}

			return null;
		}

		private void UpdateBestowableTitles()
		{
			var ownedSoP = AllegianceModel.Current.MyAllegiance.GetPlayerOwnedSeatOfPower(PlayerModel.Current.MyPlayer.PlayerId);
			// Without an owned seat, the method logs and leaves Titles as it was.
			if (null == ownedSoP)
			{
				Logger.Warn("Player does not own a seat of power");
				return;
			}

			var sopMetaTable = StaticDataProvider.Get<SeatOfPowerTable>();
			var titleMetaTable = StaticDataProvider.Get<TitleMetadataTable>();

			// Get the titles that this seat allows it's owner to bestow
			var ownerBestowableTitleIDs = sopMetaTable.Get((long)ownedSoP.ID).BestowableTitles;
			var assignableTitles = new List<AssignableTitle>();

            foreach (var dataid in ownerBestowableTitleIDs)
            {
                TitleMetadata tmd = titleMetaTable.Get(dataid.ID);
                // A title missing from the metadata table is logged by name and left out, so
                // Titles can hold fewer entries than the seat allows.
                if (tmd == null)
                {
                    Logger.Error("Unable to find metadata for title id [{0}]", dataid.Name);
                    continue;
                }

                var title = new AssignableTitle();
                title.StaticData = tmd;
                // TitleState stays null when the title has not been granted at this seat;
                // otherwise it takes the first matching granted title.
                title.TitleState = null;

				for(int i = 0; (null != ownedSoP.Titles) && i < ownedSoP.Titles.Count; ++i)
				{
					if(ownedSoP.Titles[i].titleDef.Equals(dataid))
					{
						title.TitleState = ownedSoP.Titles[i];
						break;
					}
				}

                assignableTitles.Add(title);
			}

			Titles = assignableTitles;
		}

		public string PlayerName
		{
			get
			{
				return playerName;
			}

			set
			{
				SetProperty(ref playerName, value, "PlayerName");
			}
		}

		public Guid PlayerID
		{
			get
			{
				return playerId;
			}
			
			set
			{
				SetProperty(ref playerId, value, "PlayerID");
			}
		}

		public ICommand AssignTitleCommand
		{
			get
			{
				if (assignTitleCommand == null)
				{
					// The command argument is cast to DataID, so bindings must pass a title's
					// DataID. CanExecute is consulted to block titles in cooldown.
					assignTitleCommand = new PromiseCommand(
						(arg) => ExecuteAssignTitleCommand((DataID)arg),
						(arg) => CanExecuteAssignTitleCommand((DataID)arg));
				}

				return assignTitleCommand;
			}
		}

		IPromise ExecuteAssignTitleCommand(DataID titleId)
		{
			var seat = AllegianceModel.Current.MyAllegiance.GetPlayerOwnedSeatOfPower(PlayerModel.Current.MyPlayer.PlayerId);
			// This is copied into a local so the continuation uses the player chosen when the
			// request was sent, even if PlayerID changes meanwhile.
			var playerId = this.PlayerID;

			return SoPService.SetTitleDeferred(playerId, titleId, seat.ID)
				.Then(TaskScheduler, (status) =>
				{
					var titleMetaTable = StaticDataProvider.Get<TitleMetadataTable>();
					var tmd = titleMetaTable.Get((long)titleId);

					global::AnalyticEventUtils.SetTitle(seat.ID, playerId, titleId, tmd.TitleBuffs);

					// Requests a fresh allegiance so the new title appears, then re-evaluates the
					// command so a title now in cooldown is blocked.
					AllegianceModel.Current.GetMyAllegianceDeferred();
					assignTitleCommand.SafeUpdate();

					// The dialog text is the localized completion format, with the title's male
					// name inserted at {0}.
					var titleName = LocalizationService.Current.Get(tmd.FriendlyMaleName, true);
					var dialogFormat = LocalizationService.Current.Get("TITLE_RENAME_COMPLETE", true);

					DialogUtils.InfoDialog(string.Format(dialogFormat, titleName));
				})
				.Catch((exception) =>
				{
					// Failures that carry a SetTitleStatus go through the generic notification
					// handler; any other failure shows an unknown-error dialog and is logged.
					var gex = exception as GameShared.GameException<SeatOfPowerService.SetTitleStatus>;
					if (gex != null)
					{
						var notificationException = gex.AsGenericNotificationError();
						notificationException.Handle();
					}
					else
					{
						DialogUtils.UnkownErrorDialog();
						Logger.Error("{0}", exception);
					}
				})
				.Always((exception) => 
				{
					// Closes the panel whether the request succeeded or failed.
					PanelViewService.Current.PanelViewQueue.ClosePanel();
				});
		}

		bool CanExecuteAssignTitleCommand(DataID titleId)
		{
			SeatOfPowerObject ownedSoP = AllegianceModel.Current.MyAllegiance.GetPlayerOwnedSeatOfPower(PlayerModel.Current.MyPlayer.PlayerId);
			if (null == ownedSoP) return false;

			// A title is blocked only while a grant of it at this seat has a cooldown ending after
			// the current UTC time. Titles never granted, or whose cooldown has passed, are
			// allowed, and so is any title when the seat has no titles list.
			for(int i = 0; (null != ownedSoP.Titles) && i < ownedSoP.Titles.Count; ++i)
			{
				if(ownedSoP.Titles[i].titleDef.Equals(titleId) && ownedSoP.Titles[i].CooldownExpires > DateTimeService.Current.UtcNow)
				{
					return false;
				}
			}

			return true;
		}

		public class AssignableTitle
		{
			public TitleMetadata StaticData { get; set; }
			public SeatOfPowerObject.TitleInfo TitleState { get; set; }
		}

		public override void WillShow()
		{
			base.WillShow();

			UpdateBestowableTitles();
			// Re-evaluates availability each time the panel appears, because cooldowns may have
			// run out since it was last shown.
			assignTitleCommand.SafeUpdate();
		}
	}
}
