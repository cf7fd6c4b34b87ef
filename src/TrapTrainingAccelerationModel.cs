/*
 * Drives the speed-up panel for trap production in the selected building, following the same flow
 * as TrainingAccelerationModel but with the "BUILDING" acceleration type and trap speed-up items.
 * Initialize reads texts from the passed BuildingTrainingModel and binds the remaining time and
 * cost to the selected building. UseAccelerator requests the speed-up from the TroopService, then
 * updates the inventory and the building's training notification. FinishNowCommand shows a
 * gold-spend confirmation, and its confirm command finishes the build at the current cost.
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

public class TrapTrainingAccelerationModel : BaseAccelerationModel
{
	private BuildingTrainingModel trainingModel;

	public static readonly IBindingTarget FinishNowCostProperty = PropertyBindingTarget.Register<TrapTrainingAccelerationModel>("FinishNowCost");
    
	private ILogger Log { get; set; }
	
	public TrapTrainingAccelerationModel ()
	{
	}
	
	public override void Initialize (object arg, object panelType)
	{
		Log = LogManager.GetLogger<TrapTrainingAccelerationModel>();
		// A BuildingTrainingModel is required; any other argument type makes the cast throw.
		trainingModel = (BuildingTrainingModel)arg;
		AccelerationType = "BUILDING";
		
		TargetName = trainingModel.UnitTraining.FriendlyName;
		IconName = trainingModel.UnitTraining.Icon;
		
		ActionDescription = string.Format(LocalizationService.Current.Get ("BUILDING_NUMBER"), trainingModel.NumberTraining);
		
		bindingsCollection = new BindingsCollection(this);
		
		// Time and cost come from the selection service's current building through property paths,
		// not from the argument.
		var remainingTimeBinding = Turbine.Bindings.Binding.Create( 
			ServiceProvider.Current.GetRequiredService<GameClient.BuildingSelectionService>().SelectedBuilding,
			"TrainingModel.SecondsRemaining" );
		bindingsCollection.SetBinding(BaseAccelerationModel.TimeRemainingProperty, remainingTimeBinding);
		
		var costBinding = Turbine.Bindings.Binding.Create( 
			ServiceProvider.Current.GetRequiredService<GameClient.BuildingSelectionService>().SelectedBuilding,
			"FinishNowCost" );
		bindingsCollection.SetBinding(FinishNowCostProperty, costBinding);
		
		// Base initialization happens only after the bindings exist.
		base.Initialize (arg, panelType);
	}
	
	protected override void InitAcceleratorList()
	{
		// The list is created on the first call and cleared on later calls, which keeps a rebuild
		// from doubling its entries.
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
			// Only items with the trap speed-up type qualify.
			if (list[i].ItemStaticData.SpeedupType.Equals(ReservedDataID.SpeedupType_Trap))
			{
				AddAccelerationEntry(list[i].ItemStaticData, Accelerators);
			}
		}
		// The items are sorted by speed-up amount, smallest first; for example, amounts 900, 60
		// and 3600 become 60, 900, 3600.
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
		// The target, building and unit IDs are captured now, so the asynchronous callbacks keep
		// referring to this building even if another one is selected before the reply.
		var speedupTargetID = selectionService.SelectedBuilding.TrainingModel.ProductionTarget;
		var scheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
		var buildingIID = selectionService.SelectedBuilding.IID;
		var unitTrainingDID = selectionService.SelectedBuilding.TrainingModel.UnitTraining.DID;
		
		GameShared.InventoryItem preRequestItem;
		var myInventory = ServiceProvider.Current.GetRequiredService<InventoryCache>();
		// The item is looked up before the request, so analytics receives the state from before
		// the speed-up alongside the response.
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
		// Returns early when notifications are not supported.
		if (!NotificationService.Current.IsSupported)
		{
			return;
		}
		
		try
		{
			var notifications = NotificationService.Current.LocalCoordinator.GetNotificationsOfType<BuildingTrainingPushNotification>();
			
			foreach (var note in notifications)
			{
				// Only the first notification whose building matches is updated, and the loop
				// stops there. Any exception is logged and swallowed.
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
			// The command is built lazily and cached.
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
		
		// Workshop and trap maker use the build wording, and any other building uses the
		// troop-training wording, each with the current cost.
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
					// FinishNowCost is read at confirm time, so a cost change while the dialog is
					// open is reflected.
					trainingModel.FinishTrainNow(FinishNowCost);
					
				} );
			}
			return confirmedFinishTrainNowCommand;
		}
	}
	
	public override long FinishNowCost
	{
		get { return finishNowCost; }
		// The value is written through SetProperty; the cost binding registered as
		// FinishNowCostProperty targets this property.
		set { SetProperty(ref finishNowCost, value); }
	}
}
