/*
 * Unity base component for a city platform that shows one building's state and handles taps on it.
 * Subclasses assign BuildingEntry and PlatformType and then call base Start. That call links the
 * entry back to this GameObject, subscribes to its PropertyChanged and runs every activity
 * refresh; later property changes re-run only the matching refresh. Refreshes ask
 * ProgressBarMonitor for bars and create or destroy scaffold and bubbler children. Update notices
 * finished production and sends one inventory reload at a time. Selection goes through
 * BuildingSelectionService and the city camera, and UpdatePlatformPrefab swaps the visual model
 * and plaque.
 */
namespace Assets.Scripts.Services.City
{
    using Assets.Scripts.UI;
    using GameClient;
    using GameShared;
    using System;
    using System.ComponentModel;
    using Turbine;
    using Turbine.Logging;
    using Turbine.Threading;
    using Turbine.Threading.Deferrable;
    using Turbine.Threading.Tasks;
    using Turbine.Unity;
    using UnityEngine;
    using UnityEngine.Serialization;

    public abstract class PlatformBase : NotificationMonoBehaviour
    {
        /// <summary>
        /// Added to the platform's world position to give UICameraPosition; the default moves that
        /// point 18 units along negative z.
        /// </summary>
        [SerializeField]
        private Vector3 uiCamOffset = new Vector3(0f, 0f, -18f);
        public GameObject progressBarHoldingLocation;
        // Building mesh bubbler
        [SerializeField]
        private Transform bubbleHoldingLocation;
        [SerializeField]
        private GameObject platformPrefab;
        /// <summary>
        /// The current visual model child. CreateVisualPrefab compares its name with a prefab's
        /// name to avoid rebuilding the same model, and the selection highlight is looked up under
        /// it.
        /// </summary>
        private GameObject platformInstantiated;
        [SerializeField]
        private GameObject ScaffoldPrefab;
        /// <summary>
        /// At most one scaffold exists at a time. It is created while production has seconds
        /// remaining and destroyed when production ends or after an inventory reload.
        /// </summary>
        private GameObject scaffoldInstantiated;
        [SerializeField]
        private GameObject BubblePrefab;
        /// <summary>
        /// Created on demand while the building has a harvesting model and destroyed when that
        /// model becomes null.
        /// </summary>
        private GameObject bubbleInstantiated;
        [SerializeField]
        private GameObject PlaqueLocation;
        [SerializeField]
        private GameObject PlaquePrefab;
        private GameObject plaqueInstantiated;

        /// <summary>
        /// FormerlySerializedAs lets values saved under the older field name load into this field.
        /// </summary>
        [SerializeField, FormerlySerializedAs("zoomOffset")]
        private float focusZoomAmount;

        private GameClient.BuildingModelEntry buildingModelEntry;

        /// <summary>
        /// Set in OnDestroy so that later assignments to UpdatePlatformPrefab do nothing.
        /// </summary>
        private bool destroyed;

        /// <summary>
        /// Stops Update from sending a new inventory request every frame while one is in flight;
        /// the Always callback clears it whether the request succeeds or fails.
        /// </summary>
        public bool requestedInventoryRefresh;

        /// <summary>
        /// Raised with the entry given to SelectThisPlatform, after the potential-buildings panel
        /// has been pushed for an empty platform.
        /// </summary>
        public event Action<BuildingModelEntry> OnFocusBuilding;

        public Vector3 UICameraPosition
        {
            get { return transform.position + uiCamOffset; }
        }

        public GameClient.BuildingModelEntry BuildingEntry
        {
            get
            {
                return buildingModelEntry;
            }
            protected set
            {
                SetProperty(ref buildingModelEntry, value, "BuildingEntry");
            }
        }

        public GameShared.DataID PlatformType { get; protected set; }

        public float FocusZoomAmount
        {
            get { return focusZoomAmount; }
        }

        // Listen for platform selections and turn on highlighting.
        private void Awake()
        {
            // Requires a ClickHandlerNoDrag on the same GameObject; without one, GetComponent
            // returns null and this subscription throws.
            GetComponent<ClickHandlerNoDrag>().SelectMeOnPointerUpChanged += SelectMeOnPointerUpChanged;
        }

        protected override void OnDestroy()
        {
            destroyed = true;
            GetComponent<ClickHandlerNoDrag>().SelectMeOnPointerUpChanged -= SelectMeOnPointerUpChanged;
            // BuildingEntry can still be null here if Start never ran, so the handler is removed
            // only when an entry exists.
            if (BuildingEntry != null)
                BuildingEntry.PropertyChanged -= BuildingPropertyChanged;
        }

        /// <summary>
        /// Precondition: the subclass has already set BuildingEntry, because every step below
        /// dereferences it. The resets run once so that bars, scaffold and bubbler match the
        /// entry's state at spawn.
        /// </summary>
        public virtual void Start()
        {
            this.BuildingEntry.GameObject = gameObject;

            BuildingEntry.PropertyChanged += BuildingPropertyChanged;
            ResetProduction();
            ResetTraining();
            ResetHarvesting();
            ResetCrafting();
            ResetHealing();
            ResetResearching();
        }

        /// <summary>
        /// Each notified property name triggers only its own refresh; names that are not listed are
        /// ignored.
        /// </summary>
        void BuildingPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "ProductionModel")
            {
                ResetProduction();
            }
            else if (args.PropertyName == "TrainingModel")
            {
                ResetTraining();
            }
            else if (args.PropertyName == "HarvestingModel")
            {
                ResetHarvesting();
            }
            else if (args.PropertyName == "CraftingModel")
            {
                ResetCrafting();
            }
            else if (args.PropertyName == "IsHealing")
            {
                ResetHealing();
            }
            else if (args.PropertyName == "IsResearching")
            {
                ResetResearching();
            }
        }

        /// <summary>
        /// On press (true), it sets the finger flag and enables the highlight. On release, it
        /// clears only the flag and leaves the component enabled.
        /// </summary>
        private void SelectMeOnPointerUpChanged(bool state)
        {
            if (platformInstantiated == null)
                return;
            SpriteHighlight highlight = platformInstantiated.GetComponentInChildren<SpriteHighlight>();
            if(highlight != null)
            {
                if (state == true)
                {
                    highlight.IsFingerDown = state;
                    highlight.enabled = state;
                }
                else
                {
                    highlight.IsFingerDown = state;
                }
            }
        }

        private void ResetHarvesting()
        {
            GameClient.BuildingHarvestingModel model = this.BuildingEntry.HarvestingModel;
            if (model == null)
            {
                Destroy(bubbleInstantiated);
                return;
            }
            else
            {
                AttemptCreateHarvestBubbler();
            }
        }

        /// <summary>
        /// Does nothing when the prefab or anchor is unassigned. The bubble is instantiated once
        /// and reused, but every call re-assigns the entry to its Bubbler component.
        /// </summary>
        private void AttemptCreateHarvestBubbler()
        {
            if (null == BubblePrefab)
                return;
            
            if (null == bubbleHoldingLocation)
                return;

            if (null == bubbleInstantiated)
            {
                bubbleInstantiated = Instantiate(BubblePrefab, bubbleHoldingLocation.position, Quaternion.Euler(Vector3.zero));
                bubbleInstantiated.transform.SetParent(bubbleHoldingLocation, true);
                bubbleInstantiated.transform.localRotation = Quaternion.Euler(Vector3.zero);
            }

            Bubbler bubbler = bubbleInstantiated.GetComponent<Bubbler>();
            bubbler.BuildingEntry = this.BuildingEntry;
        }


        private void AttemptCreateScaffold()
        {
            if ((null == ScaffoldPrefab) || (null != scaffoldInstantiated))
                return;

            // Unity's overloaded equality makes this test true once the component has been
            // destroyed; in that case the scaffold goes at, and under, the platform that is
            // currently selected.
            if (this == null)
            {
                //need to create a dummy platform base since ProceedRepair for wildWall needs a platform base to determine the scaffold location.
                PlatformBase baseplatform = ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().SelectedPlatform;
                scaffoldInstantiated = Instantiate(ScaffoldPrefab, baseplatform.transform.position, Quaternion.Euler(new Vector3(0f, 0f, 0f)));
                scaffoldInstantiated.transform.SetParent(baseplatform.transform, true);
            }
            else
            {
                scaffoldInstantiated = Instantiate(ScaffoldPrefab, transform.position, Quaternion.Euler(new Vector3(0f, 0f, 0f)));
                scaffoldInstantiated.transform.SetParent(transform, true);
            }
            scaffoldInstantiated.transform.localRotation = Quaternion.Euler(Vector3.zero);
        }

        /// <summary>
        /// While production has time left, requests the upgrade bar and ensures a scaffold exists;
        /// otherwise it removes the scaffold. It always finishes with ResetHealing so the healing
        /// bar follows the new production state.
        /// </summary>
        private void ResetProduction()
        {
            GameClient.BuildingProductionModel model = this.BuildingEntry.ProductionModel;
            if ((null != model) && (model.SecondsRemaining > 0))
            {
                ProgressBarMonitor.Instance.RequestProgressBar(ProgressBarMonitor.ProgressBarType.upgrade, this);
                AttemptCreateScaffold();
            }
            else if (scaffoldInstantiated != null)
            {
                Destroy(scaffoldInstantiated);
            }
            ResetHealing();
            
        }

        /// <summary>
        /// Only requests a bar when a model exists; nothing here removes a bar when the model
        /// becomes null.
        /// </summary>
        private void ResetTraining()
        {
            GameClient.BuildingTrainingModel model = this.BuildingEntry.TrainingModel;
            if (null != model)
            {
                ProgressBarMonitor.Instance.RequestProgressBar(ProgressBarMonitor.ProgressBarType.training, this);
            }
        }

        private void ResetCrafting()
        {
            GameClient.BuildingCraftingModel model = this.BuildingEntry.CraftingModel;
            if (null != model)
            {
                ProgressBarMonitor.Instance.RequestProgressBar(ProgressBarMonitor.ProgressBarType.crafting, this);
            }
        }

        /// <summary>
        /// Production takes priority: with a production model at, say, 30 seconds remaining, it
        /// returns before the healing bar is considered.
        /// </summary>
        private void ResetHealing()
        {
            GameClient.BuildingProductionModel model = this.BuildingEntry.ProductionModel;
            if ((null != model) && (model.SecondsRemaining > 0))
            {
                return;
            }

            if (this.BuildingEntry.IsHealing)
            {
                ProgressBarMonitor.Instance.RequestProgressBar(ProgressBarMonitor.ProgressBarType.healing, this);
            }
        }

        private void ResetResearching()
        {
            if (this.BuildingEntry.IsResearching)
            {
                ProgressBarMonitor.Instance.RequestProgressBar(ProgressBarMonitor.ProgressBarType.researching, this);  
            }
        }

        /// <summary>
        /// The outer null check guards the inner condition. Once production reaches zero seconds,
        /// the model stays in place until the inventory reload replaces it, so the flag keeps this
        /// from firing every frame.
        /// </summary>
        private void Update()
        {
            if(this.BuildingEntry != null)
            if ( (this.BuildingEntry.ProductionModel != null)
                &&  (this.BuildingEntry.ProductionModel.SecondsRemaining <= 0)
                && (!requestedInventoryRefresh))
            {
                RequestInventoryRefresh();
            }
        }

        private void RequestInventoryRefresh()
        {
            requestedInventoryRefresh = true; //set true so we don't spam the server with repeated requests
            var svc = ServiceProvider.Current.GetRequiredService<BuildingServiceClient.BuildingService>();
            var scheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
            // The Unity task scheduler is passed to Then, so the success callback that updates the
            // cache and destroys the scaffold runs through that scheduler.
            svc.GetBuildingsDeferred()
              .Then(scheduler, (GameShared.InventoryResponse inventoryResponse) =>
                   {
                        var invCache = ServiceProvider.Current.GetRequiredService<GameShared.InventoryCache>();
                        // A FULL update replaces the cached building inventory with the server's
                        // response.
                        invCache.UpdateInventory(inventoryResponse, GameShared.InventoryUpdateType.FULL);
                        if (null != scaffoldInstantiated)
                        {
                            Destroy(scaffoldInstantiated);
                        }
                })
              .Catch((Exception ex) =>
                    {
                        LogManager.GetLogger<PlatformBase>().Error("Unable to get inventory!\n {0}", ex);
                        CommonErrorHandler.Handle(ex);
                })
              .Always((Exception ex) => { requestedInventoryRefresh = false; });
        }

        public void SelectThisPlatform()
        {
            // BuildingModelEntry.Empty becomes the argument passed to OnFocusBuilding if the panel
            // opens.
            SelectThisPlatform(BuildingModelEntry.Empty);
        }

        /// <summary>
        /// Acts as a toggle: tapping an occupied platform that is already selected deselects it.
        /// Otherwise, unless the city camera is locked, it collects finished work, marks this
        /// platform as selected, opens the build panel when the platform is empty, and focuses the
        /// camera.
        /// </summary>
        public void SelectThisPlatform(BuildingModelEntry modelEntry)
        {
            BuildingSelectionService svc = ServiceProvider.Current.GetRequiredService<BuildingSelectionService>();

            // If panel is open and this platform is selected, shut it.
            if (!BuildingEntry.IsEmpty)
            {
                PlatformBase plat = svc.SelectedPlatform;
                if (plat == this)
                {
                    DeselectThisPlatform();
                    return;
                }
            }

            GameCameraDirector cam = CameraCollectionService.Current.GetCamera<GameCameraDirector>(eGameMode.City);
            if (cam.IsLocked)
                return;

            // Work that is ready is collected in this order: an upgrade allowed to finish
            // instantly, a trained troop, a crafted item, and then a harvest once the current time
            // passes NextHarvestTime.
            if (BuildingEntry.IsUpgrading
                && BuildingEntry.ProductionModel.InstantFinish)
            {
                BuildingEntry.FinishNowDeferred(true, true);
            }

            if (BuildingEntry.TrainingModel != null
                && BuildingEntry.TrainingModel.CanCollect)
            {
                BuildingEntry.TrainingModel.ClaimTroop();
            }

            if (BuildingEntry.CraftingModel != null
                 && BuildingEntry.CraftingModel.CanCollect)
            {
                BuildingEntry.CraftingModel.ClaimCraft();
            }

            if (this.BuildingEntry.HarvestingModel != null
                && DateTimeService.Current.UtcNow > this.BuildingEntry.HarvestingModel.NextHarvestTime)
            {
                GameClient.HarvestUtils.Harvest(this.BuildingEntry);
            }

            // Selection is recorded before the panel is pushed, so the panel opens with this
            // platform already selected.
            svc.SelectedPlatform = this;

            if (this.BuildingEntry.IsEmpty)
            {
                   var paneService = ServiceProvider.Current.GetRequiredService<PanelViewService>();
                   var panelStack = paneService.PanelViewStack;
                panelStack.PushPanelDeferred(new PanelOptions {panelType = PanelType.PlatformPotentialBuildings}
                                            ).Then((pv) => 
                                                 { if (null != OnFocusBuilding) 
                                                        OnFocusBuilding(modelEntry);});
            }

            // We don't want to focus camera on platform if we click on locked timber, 
            // gold, or food tile.
            if (BuildingEntry.Level >= 0)
            {
                cam.AnimationControl.FocusPoint(transform.position, -1f);   
            }
        }

        public void DeselectThisPlatform()
        {
            // Unlike selection, which uses the City camera, this uses whichever camera is active.
            // A locked camera leaves the selection unchanged.
            GameCameraDirector cam = CameraCollectionService.Current.GetActiveCamera<GameCameraDirector>();
            if (cam.IsLocked)
                return;
            cam.AnimationControl.CancelAnimations();
            ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().SelectedPlatform = null;
        }

        /// <summary>
        /// A write-only trigger that is ignored in edit mode and after destruction. Null restores
        /// the default platformPrefab and removes the plaque. A prefab replaces the model and adds
        /// the plaque under PlaqueLocation, only if no plaque exists.
        /// </summary>
        public GameObject UpdatePlatformPrefab
        {
            set
            {
                if (UnityEngine.Application.isEditor && !UnityEngine.Application.isPlaying)
                    return;
                if (destroyed)
                    return;

                if (null == value)
                {
                    CreateVisualPrefab(platformPrefab, false);
                    if (plaqueInstantiated != null)
                        Destroy(plaqueInstantiated);
                    return;
                }
                    
                CreateVisualPrefab(value, false);
                if (null == plaqueInstantiated)
                    plaqueInstantiated = CreatePrefab(PlaquePrefab, PlaqueLocation.transform, false); ;
            }
        }

        /// <summary>
        /// The name check works because CreatePrefab renames each instance to its prefab's name, so
        /// assigning the same prefab twice keeps the existing model. SetAsFirstSibling places the
        /// model before the platform's other children.
        /// </summary>
        public void CreateVisualPrefab(GameObject prefab, bool shouldSelect)
        {
            if (prefab == null)
                return;

            if ((platformInstantiated != null) && (platformInstantiated.name == prefab.name))
                return;

            Destroy(platformInstantiated);
            platformInstantiated = CreatePrefab(prefab, transform);
            platformInstantiated.transform.SetAsFirstSibling();

            if (shouldSelect)
                ServiceProvider.Current.GetRequiredService<BuildingSelectionService>().SelectedPlatform = this;
        }

        /// <summary>
        /// Instantiates at the target's position, parents while keeping world position, and zeroes
        /// local rotation. With zeroOffsets true, the prefab must have a RectTransform, whose
        /// offsets are zeroed to match the parent's rect.
        /// </summary>
        private GameObject CreatePrefab(GameObject prefab, Transform target, bool zeroOffsets = true)
        {
            var instantiated = Instantiate(prefab, target.position, Quaternion.identity);
            instantiated.transform.SetParent(target, true);
            instantiated.transform.localRotation = Quaternion.Euler(Vector3.zero);
            if (zeroOffsets == true)
            {
                instantiated.GetComponent<RectTransform>().offsetMin = Vector2.zero;
                instantiated.GetComponent<RectTransform>().offsetMax = Vector2.zero;
            }
            instantiated.name = prefab.name;

            return instantiated;
        }
    }
}
