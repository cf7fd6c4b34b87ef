/*
 * Base command that starts a march from a map selection and leads to the army builder. Execute
 * first asks CanMarch and clears the selection if the player may not march. Otherwise it disables
 * itself, waits for the army model's check for this march type and then for CanAttackDeferred, and
 * opens the army builder on NoError. Failures become AttackError notifications, and the final step
 * runs any AdditionalCommand and re-enables the command whatever the outcome. Subclasses change
 * the flow by overriding CanAttackDeferred, CanMarch, GetMarchType and ShowArmyBuilder.
 */
namespace GameClient.Map
{
    using GameShared;
    using GameShared.Combat;
    using GameShared.Error;
    using GameShared.Map;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Turbine;
    using Turbine.ComponentModel;
    using Turbine.Logging;
    using Turbine.Threading.Deferrable;
    using Turbine.Unity;
    using Turbine.Threading.Tasks;

    /// <summary>
    /// Handles common logic triggered when initiating an attack
    /// </summary>
    public abstract class AttackCommandBase : NotificationMonoBehaviour, ICommand
    {
        #region Constants

        /// <summary>
        /// Property key for the maximum march distance, resolved once into a DataID that all
        /// instances share.
        /// </summary>
        private const string MAXMARCHDISTANCE = "driven_MaxMarchDistance";
        private static readonly DataID maxMarchDistanceDID = DataID.GetOrCreate(MAXMARCHDISTANCE);

        #endregion

        #region Fields

        private ICommand additionalCommand;
        private object additionalCommandArgs;

        /// <summary>
        /// Starts true; Execute sets it to false while the attack checks run and back to true in
        /// the final step.
        /// </summary>
        private bool canExecute = true;

        private MapSelectionData selectionData;

        #endregion

        #region Properties

        public bool Executable
        {
            get { return this.canExecute; }
            set { SetProperty(ref this.canExecute, value); }
        }

        /// <summary>
        /// Command to be executed after the command succeeds
        /// </summary>
        public ICommand AdditionalCommand
        {
            get { return this.additionalCommand; }
            set { SetProperty(ref this.additionalCommand, value); }
        }

        /// <summary>
        /// Args to be used by AdditionalCommand
        /// </summary>
        public object AdditionalCommandArgs
        {
            get { return this.additionalCommandArgs; }
            set { SetProperty(ref this.additionalCommandArgs, value); }
        }

        public MapSelectionData SelectionData
        {
            get { return this.selectionData; }
            set { SetProperty(ref this.selectionData, value); }
        }

        #endregion

        public virtual bool CanExecute(object args)
        {
            return this.Executable;
        }

        public virtual void Execute(object args)
        {
            // The selected node is taken up front and passed to CanAttackDeferred, while the march
            // type feeds the army model check.
            var selection = this.GetSelectedObject();
            var marchType = this.GetMarchType();
            var am = ServiceProvider.Current.GetService<ArmyModel>();

            // When CanMarch refuses, it has already shown its own dialog; the selection is cleared
            // and no chain starts, so Executable stays as it was.
            if (this.CanMarch() == false)
            {
                var mapSelectionModel = ServiceProvider.Current.GetRequiredService<MapSelectionModel>();
                mapSelectionModel.ClearSelection();
                return;
            }

            // Disabling happens in the first step of the chain, so the re-enable in Always pairs
            // with it.
            Deferred.Start(() =>
            {
                this.SetExecutable(false);
            }) 
            .ThenWaitFor(am.GetCanAttackPromise(marchType))
            .ThenWaitFor<AttackError>(() => { return this.CanAttackDeferred(selection); })
                .Then(this.Scheduler, (AttackError error) =>
                {
                    // A result other than NoError is thrown so that it reaches the Catch handlers
                    // like any other failure.
                    if (error != AttackError.NoError)
                    {
                        throw new GameException<AttackError>(error, null);
                    }
                    this.ShowArmyBuilder();
                })
            .Catch<AggregateException>((AggregateException exception) =>
            {
                // The aggregate is unwrapped so that a GameException<AttackError> inside it keeps
                // its specific code.
                this.HandleException(exception.InnerException);
            })
            .Catch((Exception exception) =>
            {
                this.HandleException(exception);
            })
            .Always((Exception exception) =>
            {
                // Runs on success and on failure alike, so AdditionalCommand runs even when the
                // attack was refused.
                if (this.AdditionalCommand != null)
                {
                    this.AdditionalCommand.Execute(this.AdditionalCommandArgs);
                }
                this.SetExecutable(true);
            });
        }

        public event EventHandler<System.EventArgs> CanExecuteChanged;
        /// <summary>
        /// Raises CanExecuteChanged on every call, whether or not the value changed.
        /// </summary>
        private void SetExecutable(bool executable)
        {
            this.Executable = executable;
            if (CanExecuteChanged != null)
            {
                this.CanExecuteChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Anything that is not a GameException&lt;AttackError&gt; is reported as
        /// AttackError.ServerError with the original exception attached.
        /// </summary>
        void HandleException(Exception ex)
        {
            var typedError = ex as GameException<AttackError>;
            if (typedError != null)
            {
                HandleError(typedError);
            }
            else
            {
                HandleError(new GameException<AttackError>(AttackError.ServerError, ex));
            }
        }

        void HandleError(GameException<AttackError> error)
        {
            error.Handle();
        }

        IMapObject GetSelectedObject()
        {
            return this.selectionData.SelectedMapNode;
        }

        /// <summary>
        /// Distance is checked before troops, so a target out of range yields OutOfDistance without
        /// any troop prompt.
        /// </summary>
        protected virtual IPromise<AttackError> CanAttackDeferred(IMapObject selection)
        {
            if (this.MarchBeyondMaxDistance())
                return Promise<AttackError>.FromValue(AttackError.OutOfDistance);

            var am = ServiceProvider.Current.GetRequiredService<ArmyModel>();
            if (am.TotalTroopCount == 0)
            {
                return NoTroopsForCanAttackCheck();
            }
            return Promise<AttackError>.FromValue(AttackError.NoError);
        }

        /// <summary>
        /// Both branches end in a failed promise from the dialog, so an attack with zero troops
        /// never reaches the army builder.
        /// </summary>
        private IPromise<AttackError> NoTroopsForCanAttackCheck()
        {
            var am = ServiceProvider.Current.GetRequiredService<ArmyModel>();
            if (am.WoundedBag.TroopCount > 0)
            {
                // Has wounded troops
                // Prompt to go heal
                return this.ConfirmIncreaseTroopsDeferred("NO_TROOPS_REQUEST_HEAL");
            }
            else
            {
                // No troops or healings
                // Prompt to go to training
                return this.ConfirmIncreaseTroopsDeferred("NO_TROOPS_REQUEST_TRAIN");
            }
        }

        /// <summary>
        /// Settles only by failure: accepting clears the panels, opens the training container and
        /// fails with NoTroops, while cancelling fails with Cancelled. Both body texts lead to the
        /// same accept action.
        /// </summary>
        private IPromise<AttackError> ConfirmIncreaseTroopsDeferred(string bodyText)
        {
            Deferred<AttackError> deferred = new Deferred<AttackError>();

            string header              = LocalizationService.Current.Get("NO_TROOPS_REQUEST_HEADER");
            string body                = LocalizationService.Current.Get(bodyText);
            string accept              = LocalizationService.Current.Get("ACCEPT_TEXT");
                    
            DialogUtils.ConfirmDialog(body, null, null, header, accept,  null, null,
                // Give troops button
                () =>
                {
                    // show recommended training
                    PanelViewService.Current.PanelViewStack.ClearPanels();
                    HUDSidebarManager.Current.ToggleOrSwitchContainer(HUDSidebarManager.TabOpenType.Training);
                    HUDSidebarManager.Current.TrainingStatus.HighlightRecommendedTimer();

                    deferred.Fail(new GameException<AttackError>(AttackError.NoTroops, null));
                },
                // Cancel button
                () =>
                {
                    deferred.Fail(new GameException<AttackError>(AttackError.Cancelled, null));
                }, PanelType.ConfirmDialog);

            IPromise<AttackError> result = deferred.Promise;
            // The failure is also handled on this promise directly, in addition to any handler the
            // caller attaches.
            result.Failed += (s, e) => e.Handle();

            return result;
        }

        /// <summary>
        /// Compares squared values, so no square root is needed: with a maximum of 50 the limit is
        /// 2500, and a squared distance of exactly 2500 still counts as within range.
        /// </summary>
        public bool MarchBeyondMaxDistance()
        {
            if (!this.selectionData.SelectedMapCoord.HasValue)
            {
                // Distance is measured from the player's home center to the selected coordinate,
                // so a selection without a coordinate is rejected with NodeIsNull.
                throw new GameException<AttackError>(AttackError.NodeIsNull, null);
            }
            var maxMarchDist = (int)ServiceProvider.Current.GetRequiredService<PropertyModel>().GetValueForProperty(maxMarchDistanceDID);
            var playerHome = ServiceProvider.Current.GetRequiredService<PlayerModel>().MapHome;
            GameShared.Map.MapCoord myHomePos = playerHome.location.Center;
            GameShared.Map.MapCoord destinationPos = this.selectionData.SelectedMapCoord.Value;
            return GameShared.Map.MapCoordUtils.GetDistSquared(myHomePos, destinationPos) > maxMarchDist * maxMarchDist;
        }

        /// <summary>
        /// The order of the checks matters. No node means camp, a castle or camp node means
        /// player-combat, a type in the seat of power table means sop-attack, and any other node
        /// counts as monster-combat.
        /// </summary>
        protected virtual string GetMarchType()
        {
            string marchType;
            if (this.SelectionData.SelectedMapNode == null)
            {
                marchType = "camp";
            }
            else if (this.SelectionData.SelectedMapNode.TypeID == ReservedDataID.PlayerCastle ||
                     this.SelectionData.SelectedMapNode.TypeID == ReservedDataID.PlayerCamp)
            {
                marchType = "player-combat";
            }
            else if (StaticDataProvider.Get<SeatOfPowerTable>().Contains((long)this.SelectionData.SelectedMapNode.TypeID))
            {
                marchType = "sop-attack";
            }
            else
            {
                marchType = "monster-combat";
            }
            return marchType;
        }

        /// <summary>
        /// GetMarchType is called again here, so the request carries the same type string as the
        /// army model check as long as the selection is unchanged.
        /// </summary>
        protected virtual void ShowArmyBuilder()
        {
            var nextPanel = new PanelOptions
            {
                panelType = PanelType.ArmyBuilder,
                ModelInitArg = new ArmyBuilderPanelView.ArmyBuilderInitializationData(
                    new MarchServiceClient.CreateMarchRequest(GetMarchType(), null),
                    this.SelectionData)
            };
            var panelViewService = ServiceProvider.Current.GetRequiredService<PanelViewService>();
            panelViewService.PanelViewStack.PushPanelDeferred(nextPanel);
        }

        public void Update()
        {
         
        }

        /// <summary>
        /// At the march cap this shows the add-slot dialog with the ownership filled in by
        /// MarchSlotUtils and returns false, so the dialog appears on each refused attempt.
        /// </summary>
        protected virtual bool CanMarch()
        {
            bool canMarch = true;
            if (MyMarchesCache.Current.AtMaxMarchCount())
            {
                canMarch = false;

                MarchOwnership ownership;
                MarchSlotUtils.IsAdditionalMarchesAvailable(out ownership);

                DialogUtils.AddMarchSlotDialog(ownership);
            }
            return canMarch;
        }

        /// <summary>
        /// Looked up on each access; the step that checks the result and opens the army builder
        /// runs on it.
        /// </summary>
        protected virtual ITaskScheduler Scheduler
        {
            get
            {
                return ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
            }
        }
    }
}
