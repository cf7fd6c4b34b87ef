/*
 * Shows the shared healing state on a building and lets the player pay gold to finish healing or
 * open the healing acceleration panel. The constructor binds five properties two-way to the
 * HealingModel service, so timer values flow in from that model and writes made here flow back.
 * Each write to SecondsRemaining recomputes the building's gold finish cost unless the building
 * has a production model. Finishing calls the healing service, then on the Unity scheduler queues
 * a notification, refreshes inventory and troops, resets the healing model and closes all panels.
 */
using System;
using HealingServiceClient;
using Newtonsoft.Json;
using Turbine;
using Turbine.Bindings;
using Turbine.ComponentModel;
using GameShared;
using Turbine.Logging;
using Turbine.Threading.Tasks;
using Turbine.Threading.Deferrable;

namespace GameClient
{
	public class BuildingHealingModel : NotificationObject
	{
		/// <summary>
		/// Holds this instance's bindings for as long as the model exists.
		/// </summary>
		private BindingsCollection bindingsCollection;
		private ILogger Log;
		/// <summary>
		/// Sent as the production type in the timer-rushed analytics event.
		/// </summary>
		private const string productionType = "Heal";

		public BuildingHealingModel(BuildingModelEntry buildingModel)
		{
			this.buildingModelEntry = buildingModel;
			Log = LogManager.GetLogger<BuildingHealingModel>();
			bindingsCollection = new BindingsCollection(this);

			// The healing model is the binding source; each registered target below is tied to the
			// source property of the same name.
			HealingModel healingModel = ServiceProvider.Current.GetRequiredService<HealingModel>();

			bindingsCollection.SetBinding(StartTimeUtcProperty, Binding.Create(healingModel, "StartTimeUtc", BindingMode.TwoWay));
			bindingsCollection.SetBinding(FinishTimeUtcProperty, Binding.Create(healingModel, "FinishTimeUtc", BindingMode.TwoWay));
			bindingsCollection.SetBinding(SecondsRemainingProperty, Binding.Create(healingModel, "SecondsRemaining", BindingMode.TwoWay));
			bindingsCollection.SetBinding(HealingTransactionIDProperty, Binding.Create(healingModel, "HealingTransactionID", BindingMode.TwoWay));
			bindingsCollection.SetBinding(IsHealingProperty, Binding.Create(healingModel, "IsHealing", BindingMode.TwoWay));
		}

		private BuildingModelEntry buildingModelEntry;

		private DateTime startTimeUtc;
        private DateTime finishTimeUtc;
		private float secondsRemaining;
		private Guid healingTransactionID;
		private bool isHealing;

		public static readonly IBindingTarget StartTimeUtcProperty = PropertyBindingTarget.Register<BuildingHealingModel>( "StartTimeUtc" );
		/// <summary>
		/// This setter raises a change notification, like the setters below.
		/// </summary>
		public DateTime StartTimeUtc
		{
			get
			{
				return startTimeUtc;
			}
			set
			{
				SetProperty( ref startTimeUtc, value, "StartTimeUtc" );
			}
		}

		public static readonly IBindingTarget FinishTimeUtcProperty = PropertyBindingTarget.Register<BuildingHealingModel>( "FinishTimeUtc" );
		public DateTime FinishTimeUtc
		{
			get
			{
				return finishTimeUtc;
			}
			set
			{
				SetProperty( ref finishTimeUtc, value, "FinishTimeUtc" );
			}
		}

		public static readonly IBindingTarget SecondsRemainingProperty = PropertyBindingTarget.Register<BuildingHealingModel>("SecondsRemaining");
		public float SecondsRemaining
		{
			get
			{
				return secondsRemaining;
			}
			set
			{
				SetProperty(ref secondsRemaining, value, "SecondsRemaining");
				// Only a building without a production model gets its finish cost from the healing
				// timer; for example, 120 seconds left sets the cost to SecondsToGold(120).
				if (buildingModelEntry.ProductionModel == null)
				{
                    buildingModelEntry.FinishNowCost = GoldConversionUtils.SecondsToGold( this.SecondsRemaining );
				}
			}
		}

		public static readonly IBindingTarget HealingTransactionIDProperty = PropertyBindingTarget.Register<BuildingHealingModel>( "HealingTransactionID" );
		public Guid HealingTransactionID
		{
			get
			{
				return healingTransactionID;
			}
			set
			{
				SetProperty( ref healingTransactionID, value, "HealingTransactionID" );
			}
		}

		public static readonly IBindingTarget IsHealingProperty = PropertyBindingTarget.Register<BuildingHealingModel>("IsHealing");
		public bool IsHealing
		{
			get
			{
				return isHealing;
			}
			set
			{
				SetProperty(ref isHealing, value, "IsHealing");
			}
		}

		public float TotalDuration
		{
			get
			{
				// Seconds from start to finish, never negative.
				TimeSpan duration = FinishTimeUtc.Subtract(StartTimeUtc);
				return Math.Max(0, (float)duration.TotalSeconds);
			}
		}

		#region commands

        private ICommand openAccelerateCommand;
        public ICommand OpenAccelerateCommand
        {
            get
            {
                if ( this.openAccelerateCommand == null )
                {
                    this.openAccelerateCommand = new RelayCommand( arg =>
                    {
                        OpenAccelerate();
                    } );
                }

                return this.openAccelerateCommand;
            }
        }

        /// <summary>
        /// Pushes the healing acceleration panel with a new model and passes this instance as the
        /// panel's init argument.
        /// </summary>
        private void OpenAccelerate()
        {
            var accelerationPanelOptions = new PanelOptions();
            accelerationPanelOptions.panelType = PanelType.AccelerationHealing;
            accelerationPanelOptions.DataContext = new HealingAccelerationModel();
            accelerationPanelOptions.ModelInitArg = this;
            ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.PushPanelDeferred( accelerationPanelOptions ) ;
        }

		private ICommand finishHealNowCommand;
        public ICommand FinishHealNowCommand
        {
            get
            {
                if ( this.finishHealNowCommand == null )
                {
                    this.finishHealNowCommand = new RelayCommand( arg =>
                    {
                        OpenConfirmHealNow();
                    } );
                }

                return this.finishHealNowCommand;
            }
        }

        /// <summary>
        /// Shows a confirm dialog with the building's name and the current finish cost; only the
        /// dialog's confirm command runs FinishHealNow.
        /// </summary>
        private void OpenConfirmHealNow()
        {
            string itemCraftedName = LocalizationService.Current.Get( this.buildingModelEntry.BuildingStaticData.Name );
            string itemCraftedBody = string.Format( LocalizationService.Current.Get("GOLDSPEND_HEALTHESE"), buildingModelEntry.FinishNowCost );
            DialogUtils.ConfirmGoldSpendDialog( itemCraftedName, itemCraftedBody, ConfirmedFinishHealNowCommand );
        }

		private ICommand confirmedFinishHealNowCommand;
        public ICommand ConfirmedFinishHealNowCommand
        {
            get
            {
                if ( this.confirmedFinishHealNowCommand == null )
                {
                    this.confirmedFinishHealNowCommand = new RelayCommand( arg =>
                    {
                        FinishHealNow();
                    } );
                }

                return this.confirmedFinishHealNowCommand;
            }
        }

        private void FinishHealNow()
        {
			// Returns without calling the service when gold is below the building's finish cost.
			if ( !PurchaseUtils.CanAffordCurrency( ReservedDataID.CurrencyGold, this.buildingModelEntry.FinishNowCost ) )
			{
				return;
			}

			var taskScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
			var healingService = ServiceProvider.Current.GetRequiredService<HealingService>();

			// A blank event is made first, so the success handler has an event to finalize even if
			// preparing the real one throws.
			TimerRushed analyticsEvent = new TimerRushed( String.Empty,
														  String.Empty,
														  String.Empty,
														  0,
														  0,
														  0,
														  0,
														  0,
														  0 );
			try
			{
				int totalBuildTime = 0; // accelerating healing time so no need to be supply total upgrade time
				// Uses the service's healing transaction id as the identifier and a fixed label as
				// the name.
				analyticsEvent = AnalyticEventUtils.PrepareTimerRushedEvent( healingService.healingTransactionId,
																			"refer to heal start",
																			BuildingHealingModel.productionType,
																			this.buildingModelEntry.FinishNowCost,
																			(long)this.SecondsRemaining,
																			totalBuildTime,this.StartTimeUtc );
			}
			catch ( Exception exc )
			{
				// An analytics failure is only logged; the gold finish still goes ahead.
				Log.Error( "Failed to Create analytic event: {0}", exc );
			}

			// Remaining seconds are truncated to an int for the service call; for example, 45.7
			// becomes 45.
			healingService.FinishDeferred( (int)(SecondsRemaining) )
				.Then( taskScheduler, ( inventoryResponse ) =>
				{
			        // Queues a notification for the healed troops, read from the healing model
			        // before that model is reset below.
			        PanelViewService.Current.NotificationQueue.EnqueueNotificationModel(
				        new HealingNotificationModel( HealingModel.Current.HealingTroops ), 0.0f );
					
					AnalyticEventUtils.FinalizeTimerRushedEvent( analyticsEvent );

					var inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
					inventoryCache.UpdateInventory( inventoryResponse );

					// Requests the troop list separately and, when it arrives, overwrites the
					// whole troop bag in the cache.
					ServiceProvider.Current.GetService<TroopServiceClient.TroopService>()
						.GetTroopsDeferred().Then( taskScheduler, invResponse => { inventoryCache.UpdateInventory( invResponse, InventoryUpdateType.FullBagOverwrite ); } );
					
					// Resets the healing model from the cache; through the two-way bindings, its
					// values flow back into this model.
					ServiceProvider.Current.GetRequiredService<HealingModel>().UpdateFromCache( null );
					// Closes all panels and clears the building selection whichever panel is open,
					// unlike the crafting finish, which keeps the forge panel open.
					ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.ClearPanels();
					ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().ClearSelection();

				} )
				.Catch( exc =>
				{
					// On failure the error is logged with the building name and remaining seconds,
					// then handed to the shared error handler.
					Log.Error( "Failed to finish healing for gold on [{0}] by time [{1}]! \n{2}", buildingModelEntry.BuildingStaticData.Name, this.SecondsRemaining, exc );

					CommonErrorHandler.Handle( exc );
				} );
        }
		#endregion
	}
}
