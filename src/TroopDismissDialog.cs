/*
 * Runs a confirmation dialog for dismissing some of one troop or trap type. Initialize takes the
 * TroopDetailManager and its focused unit, and the Troop setter loads how many of that unit the
 * player owns. Quantity changes rebuild a localized body text that states the count and the power
 * lost. The confirm command calls the troop service. On success it posts a notification, refreshes
 * the inventory and the manager's count, finishes the analytics event and clears the panel queue.
 */
using System;
using Turbine;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;
using GameShared;
using GameClient;
using UnityEngine;
using GameShared.Combat;
using ServiceProvider = Turbine.ServiceProvider;

 using PanelViewService = GameClient.PanelViewService;
using Combat = GameShared.Combat;
 
 public class TroopDismissDialog : NotificationObject, IInitializable
	{
    /// <summary>
    /// Bindable holder for a quantity, starting at 1; the dialog's Item is set to the owned count
    /// of the current unit.
    /// </summary>
    public class TroopDimissQuantity :NotificationObject
        {
            private int quant = 1;

            public int quantity
                {
                 get {return quant;}
                set { SetProperty(ref quant, value, "quantity"); }
                }
        } 

        TroopDetailManager troopDetailManager;
        private string bodyText;
        GameShared.Combat.ICombatUnit troop;

        TroopDimissQuantity item = new TroopDimissQuantity();

        private string headerText = "DISMISS_TROOP_TITLE";
        private int quantity = 1;
        private int minValue = 1;
        private string confirmText = LocalizationService.Current.Get("DISMISS");
        
        public TroopDismissDialog()
        {

        }

       public TroopDimissQuantity Item
            {
                get {return item;}
                 set { SetProperty(ref item, value, "Item"); }    

            }

        public string BodyText
		{
			get { return bodyText; }
			set { SetProperty(ref bodyText, value, "BodyText"); }
		}

        public string HeaderText
        {
            get { return headerText; }
            set { SetProperty(ref headerText, value, "HeaderText"); }
        }

       
       
    /// <summary>
    /// Setting a unit also sets Item.quantity to how many of that unit the player has in the
    /// matching army group. The body text is rebuilt afterwards.
    /// </summary>
    public ICombatUnit Troop
            {
                 get { return troop; }
                 set
                 {
                     SetProperty(ref troop, value, "Troop");
                     Item.quantity = ServiceProvider.Current.GetRequiredService<ArmyModel>().GetTroopCount(GetArmyGroup(troop), troop.DID);

                     UpdateBodyText();
                 }
            }
             

             /// <summary>
             /// Power lost is the unit's Power times Quantity, cast to long; for example Power 20
             /// with Quantity 3 gives 60. Anything that is not a TroopDef is cast as a TrapDef. The
             /// result is the confirmation line plus the power-loss line, joined by a newline.
             /// </summary>
             private void UpdateBodyText()
             {
                long troopPower = 0;
                if(Troop is GameShared.Combat.TroopDef)
                     {   
                         GameShared.Combat.TroopDef troop = (GameShared.Combat.TroopDef)Troop;
                         troopPower = ((long)(troop.Power * Quantity));
                     }
                     else
                     {   
                         GameShared.Combat.TrapDef trap = (GameShared.Combat.TrapDef)Troop;
                         troopPower = ((long)(trap.Power * Quantity));
                     }

                string powerlossDescription = string.Format(LocalizationService.Current.Get("DISMISS_POWER_LOSS"), troopPower);

                BodyText = string.Format(LocalizationService.Current.Get("TROOP_DISMISS_CONFIRMATION"), Quantity, LocalizationService.Current.Get(Troop.FriendlyName));
                BodyText = string.Format("{0}\n{1}", BodyText, powerlossDescription);
             }

		public int Quantity
		{
			get { return quantity; }
			set { 
				SetProperty(ref quantity, value, "Quantity");
                // After storing the raw value, it stores again through Mathf.Clamp, using MinValue
                // and the focused entry's Count from troopDetailManager. The setter therefore
                // needs Initialize to have run first.
                SetProperty(ref quantity, Mathf.Clamp(MinValue, Quantity, troopDetailManager.FocusTroopEntry.Count), "Quantity");
                UpdateBodyText();
			}
		}

		public int MinValue
		{
			get { return minValue; }
			set { SetProperty(ref minValue, value, "MinValue"); }
		}

        public string ConfirmText
             {
                 get {return confirmText;}
                   set { SetProperty(ref confirmText, value, "ConfirmText"); }
             }

        /// <summary>
        /// arg must be the TroopDetailManager. Troop is set before Quantity because the Quantity
        /// setter rebuilds the body text from Troop and reads troopDetailManager.
        /// </summary>
        public void Initialize(object arg, object panelType)
			{
                troopDetailManager = (TroopDetailManager)arg;
				
				Troop = troopDetailManager.FocusUnit;
				Quantity = 1;
			}

        private ICommand confirmDialogCommand;
      
		public ICommand ConfirmDialogCommand
		{
			get
			{
				if (confirmDialogCommand == null)
				{
                    confirmDialogCommand = new RelayCommand((arg) => { DismissTroop(); });
				}
				return confirmDialogCommand;
			}
		}


        /// <summary>
        /// Units whose combat class is Trap are counted in the Trap group; every other class is
        /// counted in the Army group.
        /// </summary>
        static ArmyModel.ArmyGroup GetArmyGroup(global::GameShared.Combat.ICombatUnit combatUnit)
        {
            return combatUnit.CombatClass == Combat.CombatClass.Trap
                ? ArmyModel.ArmyGroup.Trap
                : ArmyModel.ArmyGroup.Army;
        }

        private void DismissTroop()
        {
            // Reads the owned count before the request is sent, so the analytics event records the
            // amount from before the dismissal.
            var troopCountInArmy = ServiceProvider.Current.GetRequiredService<ArmyModel>()
                .GetTroopCount(GetArmyGroup(Troop), Troop.DID);

            var param = AnalyticEventUtils.PrepareTroopTrapDismissEvent(Troop, troopCountInArmy, Quantity, false);

            // The success callback runs on the Unity task scheduler, so the UI, inventory cache
            // and manager updates all happen on the main thread.
            ServiceProvider.Current.GetRequiredService<TroopServiceClient.TroopService>().DismissDeferred(Troop.DID, Quantity)
            .Then(ServiceProvider.Current.GetRequiredService<Turbine.Threading.Tasks.IUnityTaskScheduler>(), (InventoryResponse inventoryResponse) =>
            {
                 PanelViewService.Current.NotificationQueue.EnqueueNotificationModel(new TroopDismissNotificationModel(troop, Quantity));
                var InventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
                InventoryCache.UpdateInventory(inventoryResponse, InventoryUpdateType.Full);
                troopDetailManager.UpdateCount();
                AnalyticEventUtils.FinalizeTroopTrapDismissEvent(param);
                Turbine.ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewQueue.ClearPanels();
         }).Catch(exc =>
				{
                   Turbine.Logging.LogManager.GetLogger<TroopDismissDialog>()
                        .Error("Unable to dismiss [{0}] of troop [{1}]! \n{2}",quantity, Troop.DID.Name,exc);
                    CommonErrorHandler.Handle(exc);
                   
                });

            }

 }
