/*
 * Shows or hides the shield effect children of a map indicator that belongs to a seat of power.
 * When the indicator's map object changes, the seat's model entry is looked up through the map
 * search cache. The shield turns on if the entry says it should be active or if ShieldTimeEnd is
 * still in the future. Setting ShieldTimeEnd re-evaluates at once, and Update turns the children
 * off once neither condition holds.
 */
namespace GameClient.Map
{
    using System;
    using GameClient.SeatsOfPower;
    using GameShared;
    using GameShared.Map;
    using Turbine;
    using Turbine.Logging;
    using UnityEngine;
    using ILogger = Turbine.Logging.ILogger;

    public class AllegianceShieldVfxView : IndicatorView<VfxAttachmentPoint>
    {
        ILogger log = LogManager.Current.GetLogger<AllegianceShieldVfxView>();

        /// <summary>
        /// Mirrors the last value passed to SetActiveChildren so that Update does nothing while the
        /// shield is already off.
        /// </summary>
        private bool shieldPrefabIsActive = false;

        SeatsOfPowerModelEntry sopEntry;
        public SeatsOfPowerModelEntry SopEntry
        {
            get
            {
                return this.sopEntry;
            }
            set
            {
                this.SetProperty(ref this.sopEntry, value);
            }
        }

        DateTime shieldTimeEnd;
        public DateTime ShieldTimeEnd
        {
            get
            {
                return this.shieldTimeEnd;
            }
            set
            {
                this.SetProperty(ref this.shieldTimeEnd, value);
                // Re-evaluates after every assignment, even one that leaves the value unchanged.
                HandleShielding();
            }
        }

        void HandleShielding()
        {
            if (ShouldShieldActivate())
            {
                EnableShield();
            }
            else
            {
                DisableShield();
            }
        }

        private bool ShouldShieldActivate()
        {
            if (this.SopEntry == null)
            {
                return false;
            }
            // Either condition is enough; an entry flag of false with an end time one minute ahead
            // still shows the shield.
            return this.SopEntry.ShieldShouldBeActive || this.ShieldTimeEnd > DateTimeService.Current.UtcNow;
        }

        void EnableShield()
        {
            this.SetActiveChildren(true);
        }

        void DisableShield()
        {
            this.SetActiveChildren(false);
        }

        void SetActiveChildren(bool setting)
        {
            shieldPrefabIsActive = setting;
            // Iterating a Transform visits only its direct children, so deeper descendants keep
            // their own active state.
            foreach (Transform t in this.transform)
            {
                t.gameObject.SetActive(setting);
            }
        }

        void Start()
        {
        }

        protected override void HandleMapObjectChanged()
        {
            if (this.MapObject == null)
            {
                DisableShield();
            }
            else
            {
                this.SopEntry = GetSeatOfPowerEntry();
                if (this.SopEntry == null)
                {
                    DisableShield();
                }
                else
                {
                    HandleShielding();
                }
            }
        }

        SeatsOfPowerModelEntry GetSeatOfPowerEntry()
        {
            var cache = ServiceProvider.Current.GetRequiredService<MapSearchCache>();
            SeatOfPowerNode sopNode;
            // When the cache has no seat of power for this object, the error is logged and null is
            // returned, which leads the caller to hide the shield.
            if (!cache.TryGetSeatOfPower(MapObject.InstanceID, out sopNode))
            {
                log.Error("Trying to get a node but no node is visible! ID: {0}", MapObject.InstanceID);
                return null;
            }
            var sopModel = ServiceProvider.Current.GetService<SeatsOfPowerModel>();
            return sopModel.GetOrCreateEntry(sopNode.TypeID);
        }

        /// <summary>
        /// Only the switch to off is handled here; turning the shield on happens through
        /// ShieldTimeEnd and map object changes.
        /// </summary>
        void Update()
        {
            // This is the special case where the shield should not be active.
            // as such we want to make sure to disable in case the date time 
            // goes beyond the shield end time value
            if (this.ShouldShieldActivate())
            {
                return;
            }

            if (!shieldPrefabIsActive)
            {
                return;
            }

            DisableShield();
        }
    }
}
