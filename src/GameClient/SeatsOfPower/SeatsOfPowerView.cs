/*
 * Shows a Seat of Power's shield effect while that shield should be active. Init stores the map
 * object and runs UpdateSoP. UpdateSoP finds the node in the cache, gets the model entry and
 * requests a refresh, then calls OnSoPUpdated. OnSoPUpdated does one of three things: attaches a
 * pooled shield and starts a timer coroutine that removes it at cooldown expiry, restarts the
 * timer on an existing shield, or removes the shield. While the view is enabled, owner-change
 * events for its own seat rerun the update, and disabling it removes both the listener and the
 * shield. Services are resolved in Awake, so they exist before Init runs.
 */
using System;
using System.Collections;
using GameShared;
using GameShared.Map;
using Turbine;
using Turbine.Logging;
using Turbine.Threading.Deferrable;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;
using GameClient.Map;
using GameClient.SeatsOfPower.FeedEvents;

namespace GameClient.SeatsOfPower
{
    public class SeatsOfPowerView : MonoBehaviour
    {
        private IMapObject soPMapObject;
        private MapSearchCache nodeCache;
        private SeatsOfPowerModel soPModel;
        private SeatOfPowerNode sopNode;
        private static ILogger logger;
        private IDateTimeProvider dateTimeService;
        private SoPShieldPool shieldPool;

        #region SoP Specifics
        private SeatsOfPowerModelEntry sopEntry;
        #endregion

        private GameObject currentShieldVFX;
        private Coroutine shieldTimerCoroutine;
        #region Monobehavior methods
        private void Awake()
        {
            // The logger is static but reassigned in every view's Awake.
            logger = LogManager.GetLogger<SeatsOfPowerView>();
            soPModel = ServiceProvider.Current.GetService<SeatsOfPowerModel>();
            nodeCache = ServiceProvider.Current.GetService<MapSearchCache>();
            dateTimeService = ServiceProvider.Current.GetService<IDateTimeProvider>();
            shieldPool = ServiceProvider.Current.GetService<SoPShieldPool>();
        }
        #endregion
        public void Init(IMapObject mapObject)
        {
            soPMapObject = mapObject;
            UpdateSoP();
        }

        public void UpdateSoP()
        {
            if (!nodeCache.TryGetSeatOfPower(soPMapObject.InstanceID, out sopNode))
            {
                // On failure, sopEntry keeps its previous value, which is null if no earlier
                // update succeeded.
                logger.Error("Trying to get a Seat of power but no node is visible! ID: {0}", soPMapObject.InstanceID);
                return;
            }
            // The entry is fetched before the refresh, so OnSoPUpdated reads this same entry once
            // the refreshed data arrives.
            sopEntry = soPModel.GetOrCreateEntry(sopNode.TypeID);
            
            soPModel.UpdateSeatDataIfNeededDeferred(sopNode.TypeID).Then(OnSoPUpdated);
        }

        private void OnSoPUpdated()
        {
            if (sopEntry.ShieldShouldBeActive)
            {
                // Example: with expiry at 12:10:00 UTC and now at 12:00:00, the timer lasts 600
                // seconds.
                TimeSpan shieldTimer = sopEntry.BubbleCooldownExpirationTime - dateTimeService.UtcNow;

                if (IsShieldVFXActive())
                {
                    // The running timer is stopped before a new one starts, so only one removal
                    // coroutine is active for the shield.
                    StopCoroutine(shieldTimerCoroutine);
                    shieldTimerCoroutine = StartCoroutine(StartShieldTimer(shieldTimer));
                }
                else
                {
                    // Attach is asynchronous, so currentShieldVFX stays null until the promise
                    // resolves and the timer starts then.
                    shieldPool.Attach(soPMapObject, gameObject).Then((createdShield) =>
                        {
                            currentShieldVFX = createdShield;
                            shieldTimerCoroutine = StartCoroutine(StartShieldTimer(shieldTimer));
                            return;

                        });
                }
            }
            else
            {
                if (IsShieldVFXActive())
                {
                    CleanUpShield();
                }
            }
        }

        private bool IsShieldVFXActive()
        {
            return currentShieldVFX != null;
        }

        private IEnumerator StartShieldTimer(TimeSpan duration)
        {
            
            // When the wait ends, the shield is removed even if no new data has arrived.
            yield return new WaitForSeconds((float)duration.TotalSeconds);
            CleanUpShield();
        }

        private void OnSeatOfPowerOwnerChanged(object sender, SeatOfPowerOwnerChanged e)
        {
            // Events that arrive before an entry exists, or that belong to other seats, are
            // ignored.
            if (sopEntry == null || e.SeatID != sopEntry.SeatID) return;
            
            UpdateSoP();
        }

        private void OnEnable()
        {
            // OnEnable already runs when the component is added, before Init, and the sopEntry
            // check above covers that gap.
            RoninFeedService.Current.AddListener<MapPersistentFeed, SeatOfPowerOwnerChanged>(OnSeatOfPowerOwnerChanged);
        }

        private void OnDisable()
        {
            RoninFeedService.Current.RemoveListener<MapPersistentFeed, SeatOfPowerOwnerChanged>(OnSeatOfPowerOwnerChanged);
            if (IsShieldVFXActive())
            {
                CleanUpShield();
            }
        }

        private void CleanUpShield()
        {
            // The reference is cleared first, so IsShieldVFXActive returns false from this point
            // on.
            currentShieldVFX = null;
            StopCoroutine(shieldTimerCoroutine);
            shieldTimerCoroutine = null;
            // The shield goes back through the pool by map object, not by the GameObject
            // reference.
            shieldPool.Detach(soPMapObject);
        }

    }
}
