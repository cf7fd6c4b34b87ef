/*
 * Represents one troop or trap training batch in a building, built from an inventory item. It
 * drives the batch's countdown, progress, collection and gold finish-now. An item without
 * in_progress data is treated as already done and collectable. Reading SecondsRemaining is what
 * refreshes progress, flips CanCollect when time runs out and reprices the building's
 * FinishNowCost. CanCollect in turn keeps the building's IsTraining flag opposite to itself.
 * ClaimTroop collects a finished batch, while FinishTrainNow pays gold after a confirm dialog to
 * end the batch early; on success, both update quests, the inventory cache and the notification
 * panels.
 */
using System;
using GameShared;
using GameShared.Combat;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Newtonsoft.Json;

using PushNotifications = GameClient.PushNotifications;
using TroopServiceClient;

namespace GameClient
{
	[JsonObject(MemberSerialization.OptIn)]
	public class BuildingTrainingModel : NotificationObject
	{
		private const string productionType = "Train";
		/// <summary>
		/// The prefab spawned on the building when a collection succeeds.
		/// </summary>
		public static string TrainingCompleteParticleAssetname = "city_building_training_rays_out.prefab";
		public BuildingModelEntry buildingModelEntry;
		private ILogger Log;

		public BuildingTrainingModel(BuildingModelEntry building, GameShared.InventoryItem item)
		{
			// item.id identifies this batch in the collect and finish requests.
			ProductionTarget = item.id;
			buildingModelEntry = building;
			UnitTraining = ServiceProvider.Current.GetService<TroopLookupService>().GetCombatUnitForID(DataIDService.Current.GetDataIDByID(item.item_def));
			Log = LogManager.GetLogger<BuildingTrainingModel>();			
			NumberTraining = (int)item.quantity;
			// buildingModelEntry must be assigned before CanCollect is set, because the setter
			// writes to it. canCollect starts false, so setting false changes nothing and leaves
			// IsTraining untouched. Setting true is a change and sets IsTraining to false.
			if(item.in_progress != null)
			{
				StartTimeUtc = item.in_progress.start_time;
				FinishTimeUtc = item.in_progress.finish_time;
				CanCollect = false;
			}
			else
				CanCollect = true;
		}

		public DateTime StartTimeUtc
		{
			get;
			private set;
		}
		
		public DateTime FinishTimeUtc
		{
			get;
			private set;
		}

		private ICombatUnit unitTraining;
		public ICombatUnit UnitTraining
		{
			get { return unitTraining; }
			set { SetProperty(ref unitTraining, value, "UnitTraining"); }
		}

		private int numberTraining;
		public int NumberTraining
		{
			get { return numberTraining; }
			set { SetProperty(ref numberTraining, value, "NumberTraining"); }
		}

		private int secondsRemaining;
		public int SecondsRemaining
		{
			// Reading this has side effects. Each get recomputes from the current time, updates
			// Progress, sets CanCollect once the finish time is reached, clamps the value to zero
			// and writes the gold price. With start 10:00, finish 10:10 and now 10:04, 360 of 600
			// seconds remain, Progress becomes 1 - 360/600 = 0.4, and the price becomes
			// SecondsToGold(360).
			get
			{
				TimeSpan time = FinishTimeUtc.Subtract(DateTimeService.Current.UtcNow);
				UpdateProgress((int)time.TotalSeconds);

				if (time.TotalSeconds <= 0)
					CanCollect = true;

				SetProperty(ref secondsRemaining, Math.Max(0, (int)time.TotalSeconds), "SecondsRemaining");
				buildingModelEntry.FinishNowCost = GoldConversionUtils.SecondsToGold(secondsRemaining);
				return secondsRemaining;
			}
		}

		public float TotalDuration
		{
			get
			{
				TimeSpan totalDuration = FinishTimeUtc.Subtract(StartTimeUtc);
				return Math.Max(0, (float)totalDuration.TotalSeconds);
			}
		}

		private void UpdateProgress(int remaining)
		{
			this.Progress = 1 - ((float)remaining / TotalDuration);
		}

		private float progress;
		public float Progress
		{
			get { return progress; }
			set { SetProperty(ref progress, value, "Progress"); }
		}

		private bool canCollect;
		public bool CanCollect
		{
			get { return canCollect; }
			set
			{
				// IsTraining is rewritten only when SetProperty reports a change, so assigning the
				// same value again leaves the building untouched.
				if (SetProperty(ref canCollect, value, "CanCollect"))
                    buildingModelEntry.IsTraining = !CanCollect;
			}
		}

		public long ProductionTarget
		{
			get;
			private set;
		}

        ICommand claimTroopCommand;
		public ICommand ClaimTroopCommand
		{
			get
			{
				if (claimTroopCommand == null)
					claimTroopCommand = new RelayCommand(arg => ClaimTroop());
				return claimTroopCommand;
			}
		}

		IPromise collectingTroopPromise;

		/// <summary>
		/// While a collection is still pending, further requests are logged and ignored. Once it
		/// has finished or failed, another attempt can start.
		/// </summary>
		public void ClaimTroop()
		{
			if(collectingTroopPromise != null && collectingTroopPromise.IsPending)
			{
				Log.Warn("Troop collection alread in progress, ignoring collect request!");
				return;
			}

            var troopService = ServiceProvider.Current.GetRequiredService<TroopService>();

			var scheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
			collectingTroopPromise = troopService.CollectTroopsDeferred(buildingModelEntry.IID, this.ProductionTarget)
				.Then(scheduler, inventoryResponse =>
				{
					// Clearing the building's TrainingModel unhooks this batch from the building
					// once the server has handed over the troops.
					buildingModelEntry.TrainingModel = null;
					QuestModel.Current.TroopsTrained(UnitTraining, NumberTraining,true);
                    buildingModelEntry.CreateParticles(TrainingCompleteParticleAssetname);
					PanelOptions options = new PanelOptions();
					options.panelType = PanelType.Notification;

					TroopCollectNotificationModel data = new TroopCollectNotificationModel(UnitTraining, NumberTraining);
					options.ModelInitArg = data;

					data.Duration = 1;
					ServiceProvider.Current.GetRequiredService<PanelViewService>().NotificationQueue.EnqueuePanel(options);

					InventoryCache helperCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
					helperCache.UpdateInventory(inventoryResponse);
					buildingModelEntry.UpdateCanUpgrade();
				})
				.Catch((Exception exc) =>
				{
					Log.Error("Unable to collect troops from [{0}]! \n{1}",
							 buildingModelEntry.BuildingStaticData.Name,
							 exc);
					CommonErrorHandler.Handle(exc);
				});
		}

		ICommand finishTrainNowCommand;
		public ICommand FinishTrainNowCommand
		{
			get
			{
				if (finishTrainNowCommand == null)
					finishTrainNowCommand = new RelayCommand(arg => OpenConfirmTrainNow());
				return finishTrainNowCommand;
			}
		}

		/// <summary>
		/// Workshop and TrapMaker buildings use the build text and every other building uses the
		/// troop training text; both show the current FinishNowCost.
		/// </summary>
		private void OpenConfirmTrainNow()
		{
			string troopName = LocalizationService.Current.Get(buildingModelEntry.BuildingStaticData.Name);
			string troopCost;
			if (buildingModelEntry.BuildingStaticData.DID == ReservedDataID.Workshop || buildingModelEntry.BuildingStaticData.DID == ReservedDataID.TrapMaker)
				troopCost = String.Format(LocalizationService.Current.Get("GOLDSPEND_BUILDTHESE"), buildingModelEntry.FinishNowCost);
			else
				troopCost = String.Format(LocalizationService.Current.Get("GOLDSPEND_TROOPTRAINING"), buildingModelEntry.FinishNowCost);
			DialogUtils.ConfirmGoldSpendDialog(troopName, troopCost, ConfirmedFinishTrainNowCommand);
		}

		ICommand confirmedFinishTrainNowCommand;
		public ICommand ConfirmedFinishTrainNowCommand
		{
			get
			{
				if (confirmedFinishTrainNowCommand == null)
					confirmedFinishTrainNowCommand = new RelayCommand(arg => FinishTrainNow(buildingModelEntry.FinishNowCost));
				return confirmedFinishTrainNowCommand;
			}
		}

		/// <summary>
		/// Does nothing when goldCost cannot be afforded, and the request sends goldCost exactly as
		/// given. On success the batch counts as trained for quests, the inventory is refreshed, a
		/// collect notification is queued, and open panels and the selection are cleared. On
		/// failure, the log line reads SecondsRemaining again, with its side effects, and the error
		/// goes to CommonErrorHandler.
		/// </summary>
		public void FinishTrainNow(long goldCost)
		{
			if (!PurchaseUtils.CanAffordCurrency(ReservedDataID.CurrencyGold, goldCost))
				return; 

			var scheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

            var troopService = ServiceProvider.Current.GetRequiredService<TroopService>();
			// A placeholder, so the finalize step has an event even when preparing the real one
			// throws.
			TimerRushed timerRushed = new TimerRushed(string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, 0, 0);
            // Read before the request because the success callback clears the building selection
            // before it searches for the push notification to cancel.
            long buildingIID = ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().SelectedBuilding.IID;
			try
			{
				// Passing SecondsRemaining here is a full read, so it also refreshes Progress and
				// the building's price.
				timerRushed = AnalyticEventUtils.PrepareTimerRushedEvent(ProductionTarget.ToString(), UnitTraining.FriendlyName, BuildingTrainingModel.productionType, goldCost, SecondsRemaining, UnitTraining.Tier, this.StartTimeUtc);
			}
			catch (Exception ex)
			{
				Log.Error("Failed to Create analytic event: {0}", ex.Message);
			}
			
			troopService.FinishDeferred(ProductionTarget, goldCost)
				.Then(scheduler, inventoryResponse =>
				{
					try
					{
						AnalyticEventUtils.FinalizeTimerRushedEvent(timerRushed);
					}
					catch (Exception ex)
					{
						Log.Error("Failed to Send Analytic Event: {0}", ex.Message);
					}

					QuestModel.Current.TroopsTrained(UnitTraining, NumberTraining, true);

					InventoryCache helperCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
					helperCache.UpdateInventory(inventoryResponse);

					PanelViewService.Current.NotificationQueue.EnqueueNotificationModel(new TroopCollectNotificationModel(UnitTraining, NumberTraining));
					ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.ClearPanels();
					ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().ClearSelection();

					if (PushNotifications.NotificationService.Current.IsSupported)
					{
						try
						{
							var notifications = PushNotifications.NotificationService.Current.LocalCoordinator.GetNotificationsOfType<PushNotifications.BuildingTrainingPushNotification>();
							foreach (var notification in notifications)
							{
								// Training notifications are matched by building alone, and only
								// the first match is cancelled.
								if(notification.BuildingIID == buildingIID)
								{
									PushNotifications.NotificationService.Current.LocalCoordinator.Cancel(notification);
									break;
								}
							}
						}
						catch (Exception ex)
						{
							Log.Error("Failed to reschedule notification: {0}", ex);
						}
					}
				})
				.Catch((Exception exc) =>
				{
					Log.Error("Failed to 'finish now' on [{0}] training by time [{1}]! \n{2}",
						 buildingModelEntry.BuildingStaticData.Name,
						 SecondsRemaining,
						 exc);
					CommonErrorHandler.Handle(exc);
				});
		}

		ICommand openAccelerateCommand;
		public ICommand OpenAccelerateCommand
		{
			get
			{
				if (openAccelerateCommand == null)
					openAccelerateCommand = new RelayCommand(arg => OpenAccelerate());
				return openAccelerateCommand;
			}
		}

		private void OpenAccelerate()
		{
			PanelOptions options = new PanelOptions();
			options.panelType = PanelType.AccelerationTraining;

			// Trap units get the trap acceleration model and every other unit gets the general
			// training model; both receive this batch as their init argument.
			if (UnitTraining.CombatClass == CombatClass.Trap)
				options.DataContext = new TrapTrainingAccelerationModel();
			else
				options.DataContext = new TrainingAccelerationModel();

			options.ModelInitArg = this;

			ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.PushPanelDeferred(options);
		}

		/// <summary>
		/// Matches on batch id and both times rather than on identity. GetHashCode XORs the same
		/// three values, so equal models hash alike.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			BuildingTrainingModel comparedItem = obj as BuildingTrainingModel;

			if (comparedItem.IsNull())
				return false;

			return ProductionTarget == comparedItem.ProductionTarget &&
				   StartTimeUtc == comparedItem.StartTimeUtc &&
				   FinishTimeUtc == comparedItem.FinishTimeUtc;
		}

		public override int GetHashCode()
		{
			return ProductionTarget.GetHashCode() ^ StartTimeUtc.GetHashCode() ^ FinishTimeUtc.GetHashCode();
		}

		/// <summary>
		/// Two IsNull operands compare equal and a single IsNull left operand compares unequal;
		/// otherwise Equals decides.
		/// </summary>
		public static bool operator ==(BuildingTrainingModel lhs, BuildingTrainingModel rhs)
		{
			if (lhs.IsNull())
			{ 
				if (rhs.IsNull())
					return true;

				return false;
			}

			return lhs.Equals(rhs);
		}
		public static bool operator !=(BuildingTrainingModel i_lhs, BuildingTrainingModel i_rhs)
		{
			return !(i_lhs == i_rhs);
		}
	}
}
