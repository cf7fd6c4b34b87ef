/*
 * Tracks one item being crafted in a building and drives what the player can do with it: collect
 * it, pay gold to finish it at once, or open an acceleration panel. The constructor loads the
 * item's static data and copies its start and finish times through UpdateTimerStatus. Reading
 * SecondsRemaining checks the current clock, updates progress, and flips the collect and
 * in-progress flags once the finish time has passed. That same read also writes the gold finish
 * cost onto the owning building entry. The claim and finish paths call the crafting service, then
 * refresh the inventory cache and the building entry on the Unity scheduler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CraftingServiceClient;
using GameShared;
using Newtonsoft.Json;
using Turbine;
using Turbine.Bindings;
using Turbine.ComponentModel;
using Turbine.Logging;
using Turbine.Threading.Tasks;
using Turbine.Threading.Deferrable;

namespace GameClient
{
	/// <summary>
	/// With opt-in serialization, Newtonsoft writes only members that carry a JSON property
	/// attribute.
	/// </summary>
	[JsonObject( MemberSerialization.OptIn )]
	public class BuildingCraftingModel : NotificationObject
	{
        /// <summary>
        /// Sent as the production type in the timer-rushed analytics event.
        /// </summary>
        private const string productionType = "Craft";
		
		/// <summary>
		/// Prefab spawned on the building when a crafted item is collected; public and static, so
		/// it can be set from outside this class.
		/// </summary>
		public static string CraftingCompleteParticleAssetname = "city_building_crafting_rays_out.prefab";
		
        private Item itemCrafting;
        
        /// <summary>
        /// These backing fields are rewritten by the SecondsRemaining getter and by
        /// UpdateTimerStatus, not only through the property setters.
        /// </summary>
        private int secondsRemaining;
        private float progress;
        private bool canCollect;
		private bool craftingInProgress;

		/// <summary>
		/// Each command is created on first read and then reused.
		/// </summary>
		private ICommand claimCraftCommand;
        private ICommand finishCraftNowCommand;
        private ICommand confirmedFinishCraftNowCommand;

        private ICommand openAccelerateCommand;

        /// <summary>
        /// The owning building: this model writes its FinishNowCost and IsCrafting, and on claim it
        /// clears the building's CraftingModel.
        /// </summary>
        public BuildingModelEntry buildingModelEntry;
		
		public BuildingCraftingModel( BuildingModelEntry building, InventoryItem item )
		{
			this.Log = LogManager.GetLogger<BuildingCraftingModel>();

			this.buildingModelEntry = building;
			// The inventory instance id names this craft in every crafting service call and is one
			// of the keys for equality.
			this.ProductionTarget = item.id;
			// Maps the item's definition id to a data id and loads the static item row, which
			// supplies the name and required level.
			this.ItemCrafting = StaticDataProvider.Get<ItemTable>().Get(DataIDService.Current.GetDataIDByID(item.item_def));

			// Sets the times and flags; an item without in-progress data starts out as
			// collectable.
			this.UpdateTimerStatus(item);
		}

		public DateTime StartTimeUtc { get; private set; }

		public DateTime FinishTimeUtc { get; private set; }

		public Item ItemCrafting
		{
			get
			{
				return this.itemCrafting;
			}
			set
			{
				this.SetProperty( ref this.itemCrafting, value, "ItemCrafting" );
			}
		}


		public int SecondsRemaining
		{
			get
			{
				// When crafting is not in progress, the value is forced to 0, and progress is
				// reset only when SetProperty reports that the stored value changed.
				if ( !CraftingInProgress )
				{
					if ( this.SetProperty( ref this.secondsRemaining, 0, "SecondsRemaining" ) )
					{
						this.UpdateProgress( 0 );
					}

					return 0;
				}

				// Reading this getter has side effects: it updates Progress, the collect and
				// in-progress flags, and the building's finish cost. For example, a finish 90
				// seconds away yields 90 and a cost of SecondsToGold(90). Once the finish passes,
				// CanCollect becomes true and CraftingInProgress false, so later reads take the
				// early branch above.
				TimeSpan timeRemaining = this.FinishTimeUtc.Subtract( DateTimeService.Current.UtcNow );
				this.UpdateProgress( (int)timeRemaining.TotalSeconds );

                if ( timeRemaining.TotalSeconds <= 0 )
                {
                    CanCollect = true;
                    CraftingInProgress = false;
                }
				else
				{
                    buildingModelEntry.FinishNowCost = GameClient.GoldConversionUtils.SecondsToGold( timeRemaining.TotalSeconds );
                    CraftingInProgress = true;
				}

				// Clamped so that an overdue craft reports 0 rather than a negative count.
				this.SetProperty( ref this.secondsRemaining, Math.Max( 0, (int) (timeRemaining.TotalSeconds) ), "SecondsRemaining" );

				return this.secondsRemaining;
			}
		}


		public float TotalDuration
		{
			get
			{
                // Seconds from start to finish, floored at 0; a start and finish 300 seconds apart
                // give 300.
                TimeSpan duration = this.FinishTimeUtc.Subtract( StartTimeUtc );
                return Math.Max( 0, (float)duration.TotalSeconds );
			}
		}


		private void UpdateProgress( int remaining )
		{
			// Fraction done, taken from seconds left: 60 left of a 300-second craft gives 1 - 0.2
			// = 0.8.
			this.Progress = 1 - ( remaining / this.TotalDuration );	// calculate from seconds
		}
		public float Progress
		{
			get
			{
				return this.progress;
			}
			set
			{
				this.SetProperty( ref this.progress, value, "Progress" );
			}
		}

		public bool CanCollect
		{
			get
			{
				return this.canCollect;
			}
			set
			{
				this.SetProperty( ref this.canCollect, value, "CanCollect" );
			}
		}

		public bool CraftingInProgress
		{
			get
			{
				return this.craftingInProgress;
			}
			set
			{
				// The building entry's IsCrafting is updated only when SetProperty reports a
				// change.
				if ( this.SetProperty( ref this.craftingInProgress, value, "CraftingInProgress" ) )
				{
					buildingModelEntry.IsCrafting = this.CraftingInProgress;
				}
			}
		}

        public long ProductionTarget { get; private set; }

		private ILogger Log { get; set; }

        /// <summary>
        /// Called at construction and after a gold finish. Present in_progress data means still
        /// crafting; its absence means ready to collect.
        /// </summary>
        public void UpdateTimerStatus( InventoryItem item )
        {
            if ( item.in_progress != null )
            {
                this.StartTimeUtc = item.in_progress.start_time;
                this.FinishTimeUtc = item.in_progress.finish_time;

                this.CanCollect = false;
                this.CraftingInProgress = true;
            }
            else
            {
                this.CanCollect = true;
                this.CraftingInProgress = false;
            }
        }
		
		#region commands

        public ICommand ClaimCraftCommand
        {
            get
            {
                if ( this.claimCraftCommand == null )
                {
                    this.claimCraftCommand = new RelayCommand( arg =>
                    {
                        ClaimCraft();
                    } );
                }

                return this.claimCraftCommand;
            }
        }

        /// <summary>
        /// Collects the finished item from the service; the success handler runs on the Unity task
        /// scheduler.
        /// </summary>
        public void ClaimCraft()
        {
            var craftingService = ServiceProvider.Current.GetRequiredService<CraftingService>();
            var taskScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();

            craftingService.CollectCraftedItemDeferred( this.ProductionTarget )
                .Then( taskScheduler, ( inventoryResponse ) =>
                {
					var questModel = ServiceProvider.Current.GetRequiredService<QuestModel>();
                    // Reads the item through the building entry before the next line clears that
                    // reference, so this order must stay.
                    questModel.CraftingClaimed(buildingModelEntry.CraftingModel.ItemCrafting);

					// Detaches this model from its building; the notification below still uses
					// this instance's own ItemCrafting.
					this.buildingModelEntry.CraftingModel = null;

					PanelViewService.Current.NotificationQueue.EnqueueNotificationModel(
					    new CraftingNotificationModel( this.ItemCrafting ), 0.0f );

                    buildingModelEntry.CreateParticles( BuildingCraftingModel.CraftingCompleteParticleAssetname );

					var inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
					// Applies the server's inventory response to the cache, then lets the building
					// re-check whether it can upgrade.
					inventoryCache.UpdateInventory( inventoryResponse );

                    buildingModelEntry.UpdateCanUpgrade();
                } )
                .Catch( exc =>
                {
                    this.Log.Error( "Unable to collect crafting from [{0}]! \n{1}", buildingModelEntry.BuildingStaticData.Name, exc );
                    // On failure the error is logged with the building name and handed to the
                    // shared error handler; this model's state is left as it was.
                    CommonErrorHandler.Handle( exc );
                } );
        }

        public ICommand FinishCraftNowCommand
        {
            get
            {
                if ( this.finishCraftNowCommand == null )
                {
                    this.finishCraftNowCommand = new RelayCommand( arg =>
                    {
                        OpenConfirmCraftNow();
                    } );
                }

                return this.finishCraftNowCommand;
            }
        }

        /// <summary>
        /// Shows a confirm dialog with the finish cost as it stands now; only the dialog's confirm
        /// command runs FinishCraftNow.
        /// </summary>
        private void OpenConfirmCraftNow()
        {
            string itemCraftedName = LocalizationService.Current.Get( this.ItemCrafting.Name );
            string itemCraftedBody = string.Format( LocalizationService.Current.Get("GOLDSPEND_CRAFTTHIS"), buildingModelEntry.FinishNowCost );
            DialogUtils.ConfirmGoldSpendDialog( itemCraftedName, itemCraftedBody, ConfirmedFinishCraftNowCommand );
        }

        public ICommand ConfirmedFinishCraftNowCommand
        {
            get
            {
                if ( this.confirmedFinishCraftNowCommand == null )
                {
                    this.confirmedFinishCraftNowCommand = new RelayCommand( arg =>
                    {
                        FinishCraftNow();
                    } );
                }

                return this.confirmedFinishCraftNowCommand;
            }
        }

        private void FinishCraftNow()
        {
            // Returns without calling the service when gold is below the building's finish cost,
            // which the SecondsRemaining getter keeps current.
            if ( !PurchaseUtils.CanAffordCurrency( ReservedDataID.CurrencyGold, this.buildingModelEntry.FinishNowCost ) )
            {
                return;
            }

            var taskScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
            var craftingService = ServiceProvider.Current.GetRequiredService<CraftingService>();
			// Captured before the call because the success handler clears the building selection
			// before it searches for the notification to cancel.
			long buildingIID = ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().SelectedBuilding.IID;

            // A blank event is made first, so the success handler still has an event to finalize
            // if preparing the real one throws.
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
                int requiredCastleLevel;
                if ( this.ItemCrafting.HasLevel() )
                {
                    // The target level sent to analytics is the item's required castle level,
                    // or 0 when it has none.
                    requiredCastleLevel = this.ItemCrafting.RequiredCastleLevel.Value;
                }
                else
                {
                    requiredCastleLevel = 0;
                }

                // Reading SecondsRemaining here also refreshes progress, the flags and the finish
                // cost as a side effect.
                analyticsEvent = AnalyticEventUtils.PrepareTimerRushedEvent( this.ProductionTarget.ToString(),
                                                                        this.ItemCrafting.Name,
                                                                        BuildingCraftingModel.productionType,
                                                                        this.buildingModelEntry.FinishNowCost,
                                                                        this.SecondsRemaining,
                                                                        requiredCastleLevel, this.StartTimeUtc );
            }
            catch ( Exception exc )
            {
                // An analytics failure is only logged; the gold finish still goes ahead.
                Log.Error( "Failed to Create analytic event: {0}", exc.Message );
            }

            // Asks the service to finish the craft for the given gold cost; the handler runs on
            // the Unity task scheduler.
            craftingService.FinishDeferred( this.ProductionTarget, this.buildingModelEntry.FinishNowCost )
                .Then( taskScheduler, ( inventoryResponse ) =>
                {
                    try
                    {
                        AnalyticEventUtils.FinalizeTimerRushedEvent( analyticsEvent );
                    }
                    catch ( Exception exc )
                    {
                        Log.Error( "Failed to send Analytic Event: {0}", exc.Message );
                    }

					var inventoryCache = ServiceProvider.Current.GetRequiredService<InventoryCache>();
					inventoryCache.UpdateInventory( inventoryResponse );

					// Outside the forge panel, all panels close and the building is deselected;
					// inside the forge panel, the view is left open.
					if(ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.CurrentPanelType != PanelType.ForgePanel)
					{
	                	ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.ClearPanels();
	                	ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().ClearSelection();
					}

					#region Local Notification Cancelation
        			if ( PushNotifications.NotificationService.Current.IsSupported )
        			{
        				try
        				{
        					IEnumerable<PushNotifications.BuildingCraftingPushNotification> enumerable = 
        						PushNotifications.NotificationService.Current.LocalCoordinator.GetNotificationsOfType<PushNotifications.BuildingCraftingPushNotification>();
        					// Cancels only the first local crafting notification that matches the
        					// captured building id, then stops.
        					foreach ( PushNotifications.BuildingCraftingPushNotification craftingNotification in enumerable )
        					{
        						if ( craftingNotification.BuildingIID == buildingIID )
        						{
        							PushNotifications.NotificationService.Current.LocalCoordinator.Cancel( craftingNotification );
        							break;
        						}
        					}
        				}
        				catch ( Exception exc )
        				{
        					// A cancel error is logged and the rest of the handler still runs.
        					Log.Error( "Failed to cancel notification: {0}", exc );
        				}
        			}
        			#endregion

					// Searches the crafting bag of the cache that was just updated.
					ReadOnlyCollection<InventoryItem> items = inventoryCache.GetItems( (long)ReservedDataID.CraftingBag );
					// Only this craft's own item sets the timer; when the finish moved it out of the
					// crafting bag there is nothing to update.
					InventoryItem craftedItem = items.FirstOrDefault( item => item.id == this.ProductionTarget );
					if ( craftedItem != null )
					{
						// Reloads the times and flags; for example, an item with no in-progress
						// data becomes collectable.
						this.UpdateTimerStatus( craftedItem );
					}
			         
                } )
                .Catch( exc =>
                {
                    this.Log.Error( "Failed to finish for gold on [{0}] by time [{1}]! \n{2}", buildingModelEntry.BuildingStaticData.Name, this.SecondsRemaining, exc );

                    CommonErrorHandler.Handle( exc );
                } );
        }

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
        /// Pushes the crafting acceleration panel with a new model and passes this instance as the
        /// panel's init argument.
        /// </summary>
        private void OpenAccelerate()
        {
            var accelerationPanelOptions = new PanelOptions();
            accelerationPanelOptions.panelType = PanelType.AccelerationCrafting;
            accelerationPanelOptions.DataContext = new CraftingAccelerationModel();
            accelerationPanelOptions.ModelInitArg = this;
            ServiceProvider.Current.GetRequiredService<PanelViewService>().PanelViewStack.PushPanelDeferred( accelerationPanelOptions ) ;
        }

        /// <summary>
        /// Two models are equal when they have the same production target, start time and finish
        /// time; null and objects of other types are unequal.
        /// </summary>
        public override bool Equals( object obj )
		{
			if ( obj == null )
			{
				return false;
			}

			var model = obj as BuildingCraftingModel;
			if ( ReferenceEquals( model, null ) )
			{
				return false;
			}

			return this.ProductionTarget == model.ProductionTarget
				&& this.StartTimeUtc == model.StartTimeUtc
				&& this.FinishTimeUtc == model.FinishTimeUtc;
		}

		public override int GetHashCode()
		{
			// XOR of the same three fields that Equals compares, so models that are equal also
			// hash equally.
			return this.ProductionTarget.GetHashCode()
				^ this.StartTimeUtc.GetHashCode()
				^ this.FinishTimeUtc.GetHashCode();
		}

		public static bool operator ==( BuildingCraftingModel lhs, BuildingCraftingModel rhs )
		{
			// Null on the left equals only null on the right; in every other case, Equals decides.
			if ( ReferenceEquals( lhs, null ) )
			{
				return ReferenceEquals( rhs, null );
			}

			return lhs.Equals( rhs );
		}

		public static bool operator !=( BuildingCraftingModel i_lhs, BuildingCraftingModel i_rhs )
		{
			return !( i_lhs == i_rhs );
		}
		#endregion
	}
}
