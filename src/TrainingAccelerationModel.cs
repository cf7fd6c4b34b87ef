/*
 * Drives the speed-up panel for troop training in the selected building. Initialize takes a
 * BuildingTrainingModel, fills the display texts and binds the remaining time and finish-now cost
 * to the BuildingSelectionService's selected building. InitAcceleratorList gathers the troop
 * speed-up items. UseAccelerator sends a speed-up request to the TroopService and, on success,
 * refreshes the inventory cache and the building's training notification. Finishing instantly
 * takes two steps: FinishNowCommand opens a gold-spend confirmation, and its confirm command calls
 * FinishTrainNow with the current cost.
 */
using System;
using Turbine;
using Turbine.Logging;
using Turbine.ComponentModel;
using GameShared;
using GameClient;
using Turbine.Resources.Json;
using TroopServiceClient;
using System.Collections.Generic;
using Turbine.Threading.Tasks;
using Turbine.Threading.Deferrable;
using Turbine.Bindings;
using GameClient.PushNotifications;
using Turbine.Unity;
using Turbine.Collections;

public class TrainingAccelerationModel : BaseAccelerationModel
{
	private BuildingTrainingModel trainingModel;

	public static readonly IBindingTarget FinishNowCostProperty = PropertyBindingTarget.Register<TrainingAccelerationModel>("FinishNowCost");

	private ILogger Log { get; set; }

	public TrainingAccelerationModel ()
	{
	}

	public override void Initialize (object arg, object panelType)
	{
		Log = LogManager.GetLogger<TrainingAccelerationModel>();
		// This is a direct cast, so any other argument type throws InvalidCastException.
		trainingModel = (BuildingTrainingModel)arg;
		AccelerationType = "TRAINING";
		
		TargetName = trainingModel.UnitTraining.FriendlyName;
		IconName = trainingModel.UnitTraining.Icon;
		
		ActionDescription = string.Format(LocalizationService.Current.Get ("TRAINING_NUMBER"), trainingModel.NumberTraining);

		bindingsCollection = new BindingsCollection (this);
		
		// Both bindings read from the selected building through property paths, not from the
		// trainingModel argument.
		var remainingTimeBinding = Turbine.Bindings.Binding.Create( 
			ServiceProvider.Current.GetRequiredService<GameClient.BuildingSelectionService>().SelectedBuilding,
			"TrainingModel.SecondsRemaining" );
		bindingsCollection.SetBinding(BaseAccelerationModel.TimeRemainingProperty, remainingTimeBinding);
		
		var costBinding = Turbine.Bindings.Binding.Create( 
			ServiceProvider.Current.GetRequiredService<GameClient.BuildingSelectionService>().SelectedBuilding,
			"FinishNowCost" );
		bindingsCollection.SetBinding(FinishNowCostProperty, costBinding);
		
		// Base initialization runs last, after the fields and bindings above are set.
		base.Initialize (arg, panelType);
	}

	protected override void InitAcceleratorList()
	{
		// An existing list is reused and cleared, so entries from an earlier call are not
		// duplicated.
		if (Accelerators == null)
		{
			accelerators = new List<AccelerationEntry>();
		}
		else
		{
			accelerators.Clear();
		}
		
		TotalTime = ServiceProvider.Current.GetRequiredService<GameClient.BuildingSelectionService>().SelectedBuilding.TrainingModel.TotalDuration;
		NotifyList<ItemModelEntry> list = ItemModel.Current.SortedItemEntries;
		
		for (int i = 0; i < list.Count; i++)
		{
			// Only items whose speed-up type is the troop type are offered.
			if (list[i].ItemStaticData.SpeedupType.Equals(ReservedDataID.SpeedupType_Troop))
			{
				AddAccelerationEntry(list[i].ItemStaticData, Accelerators);
			}
		}
		// The items are sorted ascending by speed-up amount, so amounts 3600, 60 and 300 end up
		// ordered 60, 300, 3600.
		Accelerators.Sort( delegate(AccelerationEntry x , AccelerationEntry y) 
		{ 
				return x.ItemEntry.ItemStaticData.SpeedupAmount.CompareTo(y.ItemEntry.ItemStaticData.SpeedupAmount);
		} );
		
		base.InitAcceleratorList();
	}

	public override IPromise UseAccelerator(DataID itemDID, int quantity, AccelerationEntry accEntry)
	{
		base.UseAccelerator(itemDID, quantity, accEntry);
		
		var troopService = ServiceProvider.Current.GetRequiredService<TroopService>();
		BuildingSelectionService selectionService = ServiceProvider.Current.GetRequiredService<GameClient.BuildingSelectionService>();
		var scheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
		// These values are captured before the request, so the callbacks use the building and unit
		// as they were when the speed-up was sent, even if the selection changes meanwhile.
		var speedupTargetID = selectionService.SelectedBuilding.TrainingModel.ProductionTarget;
		var buildingIID = selectionService.SelectedBuilding.IID;
		var unitTrainingDID = selectionService.SelectedBuilding.TrainingModel.UnitTraining.DID;

		GameShared.InventoryItem preRequestItem;
		var myInventory = ServiceProvider.Current.GetRequiredService<InventoryCache>();
		// The target's inventory item is read before the request, so the analytics event can be
		// given the state from before the speed-up.
		myInventory.TryGetItem(speedupTargetID, out preRequestItem);

		return troopService.SpeedupDeferred(selectionService.SelectedBuilding.TrainingModel.ProductionTarget, itemDID, quantity)
			.Then( scheduler, inventoryResponse =>
			{

				AnalyticEventUtils.Speedup(speedupTargetID, unitTrainingDID, itemDID, quantity, inventoryResponse, preRequestItem);
				
				var inv = ServiceProvider.Current.GetRequiredService<InventoryCache>();
				inv.UpdateInventory(inventoryResponse, GameShared.InventoryUpdateType.OTHER);

				UpdateNotification(buildingIID);
			})
			.Catch( exc =>
			{
				Log.Error("Failed to speedup troop [{0}] with [{1}] of [{2}]! \n{3}", 
						speedupTargetID, quantity, itemDID.Name, exc);
				CommonErrorHandler.Handle(exc);
			} );


	}

	private void UpdateNotification(long iid)
	{
		// Does nothing on platforms without notification support.
		if (!NotificationService.Current.IsSupported)
		{
			return;
		}
		
		try
		{
			var notifications = NotificationService.Current.LocalCoordinator.GetNotificationsOfType<BuildingTrainingPushNotification>();
			
			foreach (var note in notifications)
			{
				// Only the first notification for this building is updated; errors are logged and
				// not rethrown.
				if (note.BuildingIID == iid)
				{
					NotificationService.Current.LocalCoordinator.Update(note);
					return;
				}
			}
		}
		catch(Exception e)
		{
			Log.Error("Failed to reschedule notification: {0}", e);
		}
	}

	private ICommand finishNowCommand;
	public override ICommand FinishNowCommand
	{
		get
		{
			// The command is created on first access and reused afterwards.
			if (finishNowCommand == null)
			{

				finishNowCommand = new RelayCommand(
					arg => OpenConfirmTrainNow()
					);
			}
			return finishNowCommand;
		}
	}


	private void OpenConfirmTrainNow()
	{
		var name = LocalizationService.Current.Get(trainingModel.buildingModelEntry.BuildingStaticData.Name);
		
		string description;
		
		// Workshop and trap maker get the build wording, and every other building gets the
		// troop-training wording; both are formatted with the current cost.
		if (trainingModel.buildingModelEntry.BuildingStaticData.DID == ReservedDataID.Workshop ||
			trainingModel.buildingModelEntry.BuildingStaticData.DID == ReservedDataID.TrapMaker)
		{
			description = string.Format(
				LocalizationService.Current.Get("GOLDSPEND_BUILDTHESE"), FinishNowCost);
		}
		else
		{
			description = string.Format(
				LocalizationService.Current.Get("GOLDSPEND_TROOPTRAINING"), FinishNowCost);
		}
		
		DialogUtils.ConfirmGoldSpendDialog(name, description, ConfirmedFinishNowCommand);
	}

	private ICommand confirmedFinishTrainNowCommand;
	public ICommand ConfirmedFinishNowCommand
	{
		get
		{
			if (confirmedFinishTrainNowCommand == null)
			{
				confirmedFinishTrainNowCommand = new RelayCommand(
					arg =>
				{
					// The cost is read when the player confirms, not when the dialog opened.
					trainingModel.FinishTrainNow(FinishNowCost);
					
				} );
			}
			return confirmedFinishTrainNowCommand;
		}
	}
	
	public override long FinishNowCost
	{
		get { return finishNowCost; }
		// The value is stored through SetProperty; this property is the target of the cost binding
		// registered as FinishNowCostProperty.
		set { SetProperty(ref finishNowCost, value); }
	}
}
