/*
 * View model for a dialog that dismisses some wounded troops of one type. Initialize takes a
 * WoundedTroopEntry and sets Troop, which loads that type's wounded count into Item.quantity, then
 * sets Quantity to 1. Each of these steps rebuilds BodyText from a localized template. Confirming
 * asks the troop service to dismiss Quantity troops. On success it updates the inventory cache and
 * finalizes an analytics event on the Unity scheduler; on failure it logs and handles the error.
 * The panel queue is cleared straight away, without waiting for the result.
 */
using GameShared;
using GameClient;
using UnityEngine;
using Turbine;
using GameShared.Combat;
using TroopServiceClient;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Deferrable;

public class WoundedTroopDismissDialog : NotificationObject, IInitializable
{
	private string baseText = "WOUNDED_TROOP_DISMISS_CONFIRMATION";
	private string bodyText;
	public string BodyText {
		get { return bodyText; }
		set { SetProperty(ref bodyText, value); }
	}

	private string headerText = "DISMISS_TROOP_TITLE";
	public string HeaderText {
		get { return headerText; }
		set { SetProperty(ref headerText, value); }
	}

	private ICombatUnit troop;
	public ICombatUnit Troop {
		get { return troop; }
		set {
			SetProperty(ref troop, value);
			// Item.quantity holds the total wounded count for this troop type, so Troop must not
			// be set to null.
			Item.quantity = ServiceProvider.Current.GetRequiredService<ArmyModel>().GetTroopCount(ArmyModel.ArmyGroup.Wounded, Troop.DID);
			UpdateBodyText();
		}
	}

	private void UpdateBodyText ()
	{
		// The template gets the quantity as argument 0 and the localized troop name as argument 1.
		// Both setters run this, and it reads Troop, so Troop is set before Quantity, as
		// Initialize does.
		BodyText = string.Format(LocalizationService.Current.Get(baseText), Quantity, LocalizationService.Current.Get(Troop.FriendlyName));
	}

	private int quantity;
	public int Quantity {
		get { return quantity; }
		set {
			SetProperty(ref quantity, value);
			UpdateBodyText();
		}
	}

	private int minValue = 1;
	public int MinValue {
		get { return minValue; }
		set {SetProperty(ref minValue, value);}
	}

	/// <summary>
	/// This is resolved when the object is constructed, so LocalizationService must already be
	/// available then.
	/// </summary>
	private string confirmText = LocalizationService.Current.Get("DISMISS");
	public string ConfirmText {
		get { return confirmText; }
		set {SetProperty (ref confirmText, value); }
	}

	private TroopDimissQuantity item = new TroopDimissQuantity();
	public TroopDimissQuantity Item{
		get { return item; }
		set {SetProperty (ref item , value);}
	}
	public class TroopDimissQuantity: NotificationObject{
		private int quant;
		public int quantity{
			get {return quant;}
			set {SetProperty (ref quant, value);}
		}

		public TroopDimissQuantity(){
		}

	}

	public void Initialize ( object arg, object panelType ) {
		WoundedTroopEntry entry = (WoundedTroopEntry) arg;
		Troop = entry.TroopStaticData;
		Quantity = 1;
	}

	private ICommand confirmDialogCommand;
	public ICommand ConfirmDialogCommand {
		get {
			if( confirmDialogCommand == null ) {
				confirmDialogCommand = new RelayCommand(
					arg => { DismissTroop();}
				);
			}

			return confirmDialogCommand;
		}
	}


	void DismissTroop()
	{

		var armyModel = ServiceProvider.Current.GetRequiredService<ArmyModel>();
		// The full wounded count is read before dismissing so the analytics event records it next
		// to the requested amount.
		int totalQuantity = armyModel.GetTroopCount (ArmyModel.ArmyGroup.Wounded, Troop.DID);
		var dismissEvent = AnalyticEventUtils.PrepareTroopTrapDismissEvent(Troop, totalQuantity, Quantity, true);

		var scheduler = ServiceProvider.Current.GetRequiredService<Turbine.Threading.Tasks.IUnityTaskScheduler>();
		var TroopServicesApi = ServiceProvider.Current.GetRequiredService<TroopServiceClient.TroopService>();
		// The quantity field holds the same value as Quantity.
		var originalPromise = TroopServicesApi.DismissWoundedDeferred(Troop.DID, quantity);
		var newPromise = originalPromise.Then<InventoryResponse>(
			scheduler,
			inventoryResponse =>
			{
				var inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
				inventoryCache.UpdateInventory(inventoryResponse);
				AnalyticEventUtils.FinalizeTroopTrapDismissEvent(dismissEvent);
			}
		);
		newPromise.Catch(
			exc =>
			{
				var log = LogManager.GetLogger<WoundedTroopDismissDialog>();
				log.Error("Unable to dismiss [{0}] of troop [{1}]! \n{2}", quantity, Troop.DID.Name, exc);

				CommonErrorHandler.Handle(exc);
			}
		);
	
		var panelModel = ServiceProvider.Current.GetRequiredService<PanelViewService>();
		panelModel.PanelViewQueue.ClearPanels();
	}
}
