/*
 * Mirrors the first research in progress from the shared ResearchModel for a building's UI, and
 * lets the player speed it up or finish it for gold. Two-way bindings carry that research's start
 * time, finish time and remaining time into this model. Each remaining-time value also reprices
 * the building's FinishNowCost. Finishing goes through a confirm dialog whose confirmed command
 * calls FinishResearchNow. That method asks the research service to finish, then refreshes the
 * inventory, cancels the matching local push notification, and either clears panels or recounts
 * researchers. Analytics errors are only logged and do not stop the finish.
 */
using System;
using GameShared;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Bindings;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using Newtonsoft.Json;

using PushNotifications = GameClient.PushNotifications;
using ResearchServiceClient;

namespace GameClient
{
	public class BuildingResearchingModel : NotificationObject
	{
		#region DataBinding

		/// <summary>
		/// The registered names must match the public property names below, or the bindings have
		/// nothing to set.
		/// </summary>
		public static readonly IBindingTarget StartTimeUtcProperty = PropertyBindingTarget.Register<BuildingResearchingModel>("StartTimeUtc");
		public static readonly IBindingTarget FinishTimeUtcProperty = PropertyBindingTarget.Register<BuildingResearchingModel>("FinishTimeUtc");
		public static readonly IBindingTarget SecondsRemainingProperty = PropertyBindingTarget.Register<BuildingResearchingModel>("SecondsRemaining");

		private const string productionType = "Research";
		
		private BindingsCollection bindingsCollection;
		private readonly ILogger Log;

		BuildingModelEntry buildingModelEntry;

		/// <summary>
		/// The bindings point this model at paths under ResearchModel's FirstResearchInProgress.
		/// The three values arrive through the property setters rather than being computed in this
		/// class.
		/// </summary>
		public BuildingResearchingModel(BuildingModelEntry buildingModel)
		{
			buildingModelEntry = buildingModel;

			bindingsCollection = new BindingsCollection(this);

			ResearchModel researchModel = ServiceProvider.Current.GetRequiredService<ResearchModel>();
			Log = LogManager.GetLogger<BuildingResearchingModel>();

			// data binding
			bindingsCollection.SetBinding(BuildingResearchingModel.StartTimeUtcProperty, 
				Binding.Create(researchModel, "FirstResearchInProgress.ResearchInProgress.start_time", BindingMode.TwoWay));

			bindingsCollection.SetBinding(BuildingResearchingModel.FinishTimeUtcProperty, 
				Binding.Create(researchModel, "FirstResearchInProgress.ResearchInProgress.finish_time", BindingMode.TwoWay));

			bindingsCollection.SetBinding(BuildingResearchingModel.SecondsRemainingProperty, 
				Binding.Create(researchModel, "FirstResearchInProgress.TimeRemaining", BindingMode.TwoWay));
		}
		#endregion

		public DateTime StartTimeUtc { get; set; }
		public DateTime FinishTimeUtc { get; set; }

		private float secondsRemaining;
		public float SecondsRemaining
		{
			get { return secondsRemaining; }
			// Every value that arrives here also reprices finish-now with no free threshold, so
			// 120 seconds left costs SecondsToGold(120).
			set
			{
				SetProperty(ref secondsRemaining, value, "SecondsRemaining");
				buildingModelEntry.FinishNowCost = GoldConversionUtils.SecondsToGold(SecondsRemaining);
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

		ICommand finishResearchNowCommand;
		public ICommand FinishResearchNowCommand
		{
			get
			{
				if (finishResearchNowCommand == null)
					finishResearchNowCommand = new RelayCommand(arg => OpenConfirmResearchNow());
				return finishResearchNowCommand;
			}
		}

		/// <summary>
		/// The dialog text shows the building's current FinishNowCost, and confirming runs
		/// ConfirmedFinishResearchNowCommand.
		/// </summary>
		private void OpenConfirmResearchNow()
		{
			string researchName = LocalizationService.Current.Get(ResearchModel.Current.FirstResearchInProgress.TechStaticData.Name);
			string researchCost = String.Format(LocalizationService.Current.Get("GOLDSPEND_RESEARCHTHIS"), buildingModelEntry.FinishNowCost);
			DialogUtils.ConfirmGoldSpendDialog(researchName, researchCost, ConfirmedFinishResearchNowCommand);
		}

		ICommand confirmedFinishResearchNowCommand;
		public ICommand ConfirmedFinishResearchNowCommand
		{
			get
			{
				// The research to finish is looked up when the command runs, not when it is
				// created, so the cached command targets whichever research is first at that
				// moment.
				if (confirmedFinishResearchNowCommand == null)
					confirmedFinishResearchNowCommand = new PromiseCommand(arg => FinishResearchNow(ResearchModel.Current.FirstResearchInProgress));
				return confirmedFinishResearchNowCommand;
			}
		}

		private void OpenAccelerate()
		{
			PanelOptions options = new PanelOptions();
			options.panelType = PanelType.AccelerationResearch;
			options.DataContext = new ResearchAccelerationModel();
			options.ModelInitArg = ServiceProvider.Current.GetRequiredService<ResearchModel>().FirstResearchInProgress;

			ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.PushPanelDeferred(options);
		}

		/// <summary>
		/// Returns null without contacting the server when the player cannot afford the building's
		/// FinishNowCost. Otherwise it returns the promise chain, whose Catch logs the failure and
		/// hands it to CommonErrorHandler. Passing clearPanels as false keeps open panels and
		/// recounts researchers instead.
		/// </summary>
		public IPromise FinishResearchNow(ResearchModelEntry toFinish, bool clearPanels = true)
		{
			if (!PurchaseUtils.CanAffordCurrency(ReservedDataID.CurrencyGold, buildingModelEntry.FinishNowCost))
				return null;
			
			var scheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
			ResearchService researchService = ServiceProvider.Current.GetRequiredService<ResearchService>();
			// Both ids are captured before the request so the success callback can pick out this
			// research's notification.
			long buildingIID = toFinish.MaestersTower.IID;
			long researchID = toFinish.ID;
			// A placeholder event, so the finalize step has a value even when preparing the real
			// event throws.
			TimerRushed timerRushed = new TimerRushed(string.Empty, string.Empty, string.Empty, 0, 0, 0, 0, 0, 0);

			try
			{
				timerRushed = AnalyticEventUtils.PrepareTimerRushedEvent(toFinish.ID.ToString(), ResearchModel.Current.FirstResearchInProgress.DataID.Name, BuildingResearchingModel.productionType, toFinish.FinishNowCost, toFinish.TimeRemaining, toFinish.Level, this.StartTimeUtc);
			}
			catch (Exception ex)
			{
				Log.Error("Failed to Create analytic event: {0}", ex.Message);
			}

			return researchService.FinishDeferred((long)toFinish.DataID, toFinish.FinishNowCost)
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

				InventoryCache helperCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
				helperCache.UpdateInventory(inventoryResponse);

				if (PushNotifications.NotificationService.Current.IsSupported)
				{
					try
					{
						var notifications = PushNotifications.NotificationService.Current.LocalCoordinator.GetNotificationsOfType<PushNotifications.BuildingResearchPushNotification>();
						foreach (var notification in notifications)
						{
							// Only the first notification that matches both the building and the
							// research is cancelled.
							if (notification.BuildingIID == buildingIID && notification.ResearchModelEntryIID == researchID)
							{
								PushNotifications.NotificationService.Current.LocalCoordinator.Cancel(notification);
								break;
							}
						}
					}
					catch (Exception ex)
					{
						Log.Error("Failed to cancel notification: {0}", ex);
					}
				}

				//clears the panels to let the player access only to the research panel of the building and not be confused with panels that might have been opened from tutorial button
				if (clearPanels)
				{
					ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.ClearPanels();
					ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().ClearSelection();
				}
				else
					ResearcherModel.Current.UpdateNumResearchers();
			})
				.Catch((Exception exc) =>
				{
					Log.Error("Failed to finish research on a [{0}] training by time [{1}]! \n{2}",
						 buildingModelEntry.BuildingStaticData.Name,
						 toFinish.TimeRemaining,
						 exc);
					CommonErrorHandler.Handle(exc);
				});
		}
	}
}
