/*
 * Turns a player's choice of march type and target into a request to the march service, and keeps
 * the local march state in step with the result. Speed, maximum size and travel time come from
 * each march type's static data combined with values from the property model. CreateMarchOrRally
 * is the public entry point: it first checks whether the attack would break the player's peace
 * shield and asks for confirmation, and only then sends a create-march, create-rally or join-rally
 * request. Successful responses update the march caches, the map's march layer, stamina and the
 * boost bag cache. Failed responses are turned into error dialogs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Assets.Scripts.Utils;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;
using GameClient.Map;
using GameShared;
using GameShared.Combat;
using GameShared.Map;
using MapServiceClient;
using MarchServiceClient;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using GameShared.Error;
using MarchService = MarchServiceClient.MarchService;
using Turbine;

namespace GameClient
{
    public class CreateMarchUtils
    {
        /// <summary>
        /// Placeholder that GetMarchTime returns when the selected node has no known distance from
        /// home.
        /// </summary>
        private const string emptyTimeString = "--:--:--";

        /// <summary>
        /// Dependencies are captured once here and exposed only through protected get-only
        /// properties, so they cannot be swapped after construction.
        /// </summary>
        public CreateMarchUtils(
            ILogManager logManager,
            IMarchService marchService,
            PropertyModel propertyModel,
            MyMarchesCache marchCache,
            MarchMapObjectCache mapObjectCache,
            IUnityTaskScheduler taskScheduler
            )
        {
            Log = logManager.GetLogger<CreateMarchUtils>();
            MarchService = marchService;
            PropertyModel = propertyModel;
            MarchCache = marchCache;
            MapObjectCache = mapObjectCache;
            TaskScheduler = taskScheduler;
        }

        /// <summary>
        /// Resolved from the global service provider on every access rather than stored, so it
        /// always returns whatever instance the provider currently holds.
        /// </summary>
        public static CreateMarchUtils Instance
        {
            get { return Turbine.ServiceProvider.Current.GetRequiredService<CreateMarchUtils>(); }
        }

        protected ILogger Log { get; private set; }
        protected IMarchService MarchService { get; private set; }
        protected PropertyModel PropertyModel { get; private set; }
        protected MyMarchesCache MarchCache { get; private set; }
        protected MarchMapObjectCache MapObjectCache { get; private set; }
        protected IUnityTaskScheduler TaskScheduler { get; private set; }

        /// <summary>
        /// The base property value is added to the conditional one when that calculation is valid.
        /// For example, a base of 50 plus a conditional 10 gives 60.
        /// </summary>
        public int GetMaxMarchSize(string marchType)
        {
            var marchTypeData =
                GameShared.StaticDataProvider.Get<GameShared.MarchTypeTable>().GetDataForMarchType(marchType);
            if (marchTypeData == null)
            {
                Log.Error("Failed to find march data for type {0}", marchType);
                // An unknown march type yields a size of 0 after logging, so callers see no room
                // for troops rather than an exception.
                return 0;
            }

            // Each property value is cast to int on its own before the sum, so 49.7 and 10.6 give
            // 49 + 10 = 59, not 60.
            int maxMarchSize = (int) PropertyModel.GetPropertyModelEntry(marchTypeData.BaseMaxMarchSizeCalculation).PropertyValue;
            if (marchTypeData.ConditionalMaxMarchSizeCalculation.IsValid())
            { 
                maxMarchSize += (int) PropertyModel.GetPropertyModelEntry(marchTypeData.ConditionalMaxMarchSizeCalculation).PropertyValue;
            }
            return maxMarchSize;
        }

        public double GetMarchSpeed(string marchType)
        {
            var marchTypeData =
                GameShared.StaticDataProvider.Get<GameShared.MarchTypeTable>().GetDataForMarchType(marchType);
            if (marchTypeData == null)
            {
                Log.Error("Failed to find march data for type {0}", marchType);
                // An unknown type falls back to speed 1 rather than 0, so the division in
                // GetMarchTime stays finite.
                return 1;
            }

            double baseSpeed = marchTypeData.BaseMarchSpeed;
            // The modifiers are fractional bonuses added together before they are applied, not
            // multiplied one after another.
            double modSpeed = PropertyModel.GetPropertyModelEntry(marchTypeData.BaseMarchSpeedModCalculation).PropertyValue;
            if (marchTypeData.ConditionalMarchSpeedModCalculation.IsValid())
            {
                modSpeed += PropertyModel.GetPropertyModelEntry(marchTypeData.ConditionalMarchSpeedModCalculation).PropertyValue;
            }

            // With a base of 2.0 and modifiers of 0.25 and 0.25, the speed is 2.0 * (1 + 0.5) =
            // 3.0. A negative total modifier slows the march down.
            var speed = baseSpeed*(1.0 + modSpeed);
            return speed;
        }

        /// <summary>
        /// Travel time is distance divided by speed, where the multiplier scales the speed. A
        /// distance of 300 at speed 3.0 with multiplier 2 gives 300 / 6 = 50, which is then
        /// formatted.
        /// </summary>
        public string GetMarchTime(MapSelectionData selection, string marchType, double multiplier = 1.0)
        {
            var distance = selection.NodeDistanceFromHome;
            // A distance of -1 marks a node with no known distance from home, so the placeholder
            // is shown instead of a computed time.
            if (distance == -1f)
            {
                return emptyTimeString;
            }

            double speed = Instance.GetMarchSpeed(marchType);
            speed *= multiplier;
            var time = distance/speed;
            // The cast truncates the time, so 50.9 is formatted as 50.
            return Assets.Scripts.Utils.TimeUtils.GetTimeString((int) time);
        }

        /// <summary>
        /// Puts a march that came back in a service response into both local caches and flags the
        /// march layer for redraw.
        /// </summary>
        public void UpdateMarchRenderers(MarchResponseObject march)
        {
            // march cache doesn't get sent in the feed, so update from the response
            MarchCache.AddMarch(march);
            MapObjectCache.InsertOrUpdateInCache(march);

            var map = MapPresenter.Current;
            // There may be no active map presenter. In that case the caches are still updated and
            // the redraw is skipped.
            if (map != null)
            {
                map.DirtyLayer(MapLayerType.Marches);
            }
        }

        /// <summary>
        /// Returns a promise that resolves when the march may be sent. It is rejected with
        /// MarchInvalid for an unknown type, and it waits on the player's answer when the march
        /// would break an active peace shield.
        /// </summary>
        private IPromise ConsiderAttackerPeaceShield(CreateMarchRequest request)
        {
            var marchTypeData =
                GameShared.StaticDataProvider.Get<GameShared.MarchTypeTable>().GetDataForMarchType(
                    request.marchType);
            if (marchTypeData == null)
            {
                Log.Error("Failed to find march data for type {0}", request.marchType);
                return Promise.FromException(new GameException<AttackError>(AttackError.MarchInvalid));
            }

            var boostModel = BoostModel.Current;
    
            long peaceShieldID;
            // The prompt appears only when the march type inhibits peace shields and the boost
            // model reports a shield ID. Every other case resolves immediately.
            if (marchTypeData.InhibitPeaceShield &&
                boostModel.TryGetPeaceShieldID(out peaceShieldID))
            {
                return PromptUserToBreakAttackBoost(request, peaceShieldID);
            }
            return Promise.Success;
        }

        /// <summary>
        /// Wraps the confirm dialog in a Deferred, so the caller's continuation runs only once the
        /// player has chosen.
        /// </summary>
        private IPromise PromptUserToBreakAttackBoost(CreateMarchRequest request, long peaceShieldID)
        {
            BoostModelEntry peaceShieldBoost;
            // If no peace-shield boost item is found, the message is still formatted, with an
            // empty string where the boost name would go.
            string title = BoostModel.Current.TryGetItemOfType(ReservedDataID.BoostPeaceShield, out peaceShieldBoost)
                ? string.Format(LocalizationService.Current.Get("ATTACK_WILL_DESTROY_BOOST"),
                    LocalizationService.Current.Get(peaceShieldBoost.BoostStaticData.Name))
                : string.Format(LocalizationService.Current.Get("ATTACK_WILL_DESTROY_BOOST"), string.Empty);

            var deferred = new Deferred();
            DialogUtils.ConfirmDialog(title, null, null, LocalizationService.Current.Get("WARNING"),
                LocalizationService.Current.Get("BUTTON_USE"), null, null, () =>
                {
                    // The shield ID is written into the request before the deferred succeeds, so
                    // the request sent afterwards carries the shield to cancel.
                    request.cancelPeaceShieldID = peaceShieldID;
                    deferred.Succeed();
                }, () =>
                {
                    // Declining rejects the promise with Cancelled, so the Then continuation in
                    // CreateMarchOrRally never runs and nothing is sent.
                    deferred.Fail(new GameException<AttackError>(AttackError.Cancelled));
                }, PanelType.ConfirmDialog);
            return deferred.Promise;
        }

        /// <summary>
        /// Sends nothing until the peace-shield check resolves. After that, the runtime type of the
        /// request picks which service call is made.
        /// </summary>
        public void CreateMarchOrRally(CreateMarchRequest request, MapSelectionData selectionData)
        {
            ConsiderAttackerPeaceShield(request).Then(() =>
            {
                // The two rally request types are tested before falling back to a plain march, so
                // only requests of neither type go to CreateMarch.
                if (request is CreateRallyRequest)
                {
                    CreateRally(request as CreateRallyRequest, selectionData);
                } else if (request is JoinRallyRequest)
                {
                    JoinRally(request as JoinRallyRequest, selectionData);
                }
                else
                {
                    CreateMarch(request, selectionData);
                }
            });
        }

        private void CreateMarch(CreateMarchRequest createMarchRequest, MapSelectionData selectionData)
        {
            // The node is read before the request is sent, so the analytics event reports the node
            // selected at send time.
            var selectedNode = selectionData.SelectedMapNode;

            // Both continuations are run through TaskScheduler, so the cache, model and dialog
            // updates happen on that scheduler.
            MarchService.CreateMarchDeferred(createMarchRequest)
                .Then(TaskScheduler, delegate(CreateMarchResponse result)
                {
                    // Errors from the renderer update or from analytics are only logged. This way
                    // they cannot stop the stamina update and the bag expiry that follow.
                    try
                    {
                        UpdateMarchRenderers(result.march);
                        AnalyticEventUtils.MarchStart(result, selectedNode, createMarchRequest.loadout);
                    }
                    catch (Exception e)
                    {
                        Turbine.Logging.LogManager.GetLogger("CreateMarchUtils").Error("{0}", e);
                    }

                    // The response may leave stamina out, in which case the stamina model is left
                    // unchanged.
                    if (result.stamina != null)
                    {
                        Turbine.ServiceProvider.Current.GetRequiredService<StaminaModel>().UpdateFromCache(result.stamina);
                    }

                    // The boost bag cache is expired after every successful march, whether or not
                    // the response carried stamina.
                    Turbine.ServiceProvider.Current.GetRequiredService<InventoryCache>().ExpireBagCache(ReservedDataID.BoostBag);
                })
                .Catch(TaskScheduler, delegate(Exception ex)
                {
                    // Create-march status errors handle themselves through Handle. Any other
                    // exception gets the generic UnkownErrorDialog.
                    var cme = ex as GameException<MarchService.CreateMarchStatus>;
                    if (cme != null)
                    {
                        cme.Handle();
                    }
                    else
                    {
                        DialogUtils.UnkownErrorDialog();
                    }
                });
        }

        /// <summary>
        /// On success this adds the march only to MarchCache, not to the map object cache, and does
        /// not dirty the march layer. It reads stamina without a null check and does not expire the
        /// boost bag.
        /// </summary>
        private void CreateRally(CreateRallyRequest createRallyRequest, MapSelectionData selectionData)
        {
            var selectedNode = selectionData.SelectedMapNode;

            MarchService.CreateRallyDeferred(createRallyRequest)
                .Then(TaskScheduler, delegate(CreateMarchResponse result)
                {
                    try
                    {
                        MarchCache.AddMarch(result.march);

                        AnalyticEventUtils.CreateRally(createRallyRequest, result, selectedNode);
                    }
                    catch (Exception e)
                    {
                        Turbine.Logging.LogManager.GetLogger("CreateMarchUtils").Error("{0}", e);
                    }
                    Turbine.ServiceProvider.Current.GetRequiredService<StaminaModel>().UpdateFromCache(result.stamina);
                })
                .Catch(TaskScheduler, delegate(Exception ex)
                {
                    var cme = ex as GameException<MarchService.CreateMarchStatus>;
                    if (cme != null)
                    {
                        cme.Handle();
                    }
                    else
                    {
                        DialogUtils.UnkownErrorDialog();
                    }
                });
        }

        private void JoinRally(JoinRallyRequest joinRequest, MapSelectionData selectionData)
        {
            var selectedNode = selectionData.SelectedMapNode;

            MarchService.JoinRallyDeferred(joinRequest)
                .Then(TaskScheduler, delegate(CreateMarchResponse result)
                {
                    try
                    {
                        // Analytics is logged here before the renderers are updated. Both sit in
                        // the same try, so an exception in analytics skips UpdateMarchRenderers.
                        AnalyticEventUtils.JoinRally(joinRequest, result, selectedNode);

                        UpdateMarchRenderers(result.march);
                    }
                    catch (Exception e)
                    {
                        Turbine.Logging.LogManager.GetLogger("CreateMarchUtils").Error("{0}", e);
                    }

                    if (result.stamina != null)
                    {
                        Turbine.ServiceProvider.Current.GetRequiredService<StaminaModel>().UpdateFromCache(result.stamina);
                    }

                    Turbine.ServiceProvider.Current.GetRequiredService<InventoryCache>().ExpireBagCache(ReservedDataID.BoostBag);
                })
                .Catch(TaskScheduler, delegate(Exception ex)
                {
                    var cme = ex as GameException<MarchService.CreateMarchStatus>;
                    if (cme != null)
                    {
                        cme.Handle();
                    }
                    else
                    {
                        DialogUtils.UnkownErrorDialog();
                    }
                });
        }

        /// <summary>
        /// Looks through the ArmyBag inventory for an item whose DataID name is Footman. The first
        /// match yields a loadout of exactly one Footman.
        /// </summary>
        public List<MarchingTroopData> CreateLoadout(AdminInputBox ui)
        {
            InventoryCache ic = Turbine.ServiceProvider.Current.GetRequiredService<InventoryCache>();
            ReadOnlyCollection<InventoryItem> items = ic.GetItems((long) ReservedDataID.ArmyBag);
            if (items != null && items.Count > 0)
            {
                foreach (InventoryItem item in items)
                {
                    DataID dataId = DataIDService.Current.GetDataIDByID(item.item_def);
                    if (dataId.Name.Equals("Footman"))
                    {
                        return new List<MarchingTroopData>()
                        {
                            new MarchingTroopData()
                            {
                                troopDef = DataID.GetOrCreate("Footman").ID,
                                quantity = 1,
                            }
                        };
                    }
                }
            }
            // An empty or missing army bag, or one without a Footman, ends here: a message is
            // written to the input box and null is returned.
            ui.AddOutputText("You must have 'Footman' in your inventory to create a march.", true);
            return null;
        }
    }
}
