/*
 * Base for combat report messages. It holds a victory flag and, per Guid, a map from troop DataID
 * to resolved combat results. Concrete reports implement CalculateDetails(). The nested CombatData
 * turns one such troop map into tallies per combat class for display. Its CalculateDetails resets
 * every total, then handles each troop entry: it looks up the unit, adds a casualty row, adds
 * survived, wounded and deployed counts to that unit's class, and accumulates the power of killed
 * and wounded troops into TotalPowerDelta.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceClients;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.Mgp.Accounts;
using FeedServiceClient;
using GameShared;
using GameShared.Combat;

namespace GameClient
{
    public abstract class CombatMessage : Message
    {
        /// <summary>
        /// This is the per-report hook that each concrete message type implements to fill in its
        /// details.
        /// </summary>
        public abstract void CalculateDetails();

        //Constructor
        public CombatMessage(FeedEventData eventData) : base(eventData) { }

        /// <summary>
        /// The field is protected, so subclasses can assign it directly; doing so skips the change
        /// notification that the IsVictory setter raises.
        /// </summary>
        protected bool isVictory;
        public bool IsVictory
        {
            get { return isVictory; }
            set { SetProperty(ref isVictory, value); }
        }


        /// <summary>
        /// Two-level lookup: the outer key is a Guid, and the inner key is a troop DataID mapping
        /// to that troop's resolved counts.
        /// </summary>
        private Dictionary<Guid, Dictionary<DataID, CombatResolvedTroopDetails>> combatDetails;
        public Dictionary<Guid, Dictionary<DataID, CombatResolvedTroopDetails>> CombatDetails
        {
            get { return combatDetails; }
            set { SetProperty(ref combatDetails, value); }
        }



        #region CombatData class
        //all CombatMessage types will have a CombatData object.
        //the data retrieved from the service will get calculated using CalculateDetails... for each report, the details will get populated in a slightly different way
        public class CombatData : NotificationObject
        {
            #region properties

            //loss details info
            private NotifyList<PvETroopCasualtiesData> infantryCasualties;
            private long infantryWoundedTotal;
            private long infantrySurvivedTotal;
            private NotifyList<PvETroopCasualtiesData> rangedCasualties;
            private long rangedWoundedTotal;
            private long rangedSurvivedTotal;
            private NotifyList<PvETroopCasualtiesData> mountedCasualties;
            private long mountedWoundedTotal;
            private long mountedSurvivedTotal;
            private NotifyList<PvETroopCasualtiesData> siegeCasualties;
            private long siegeWoundedTotal;
            private long siegeSurvivedTotal;

            /// <summary>
            /// This is the combined count of the infantry, ranged and mounted classes; siege troops
            /// are tallied only in siegeDeployed.
            /// </summary>
            private long troopsDeployed;
            private long infantryDeployed;
            private long rangedDeployed;
            private long mountedDeployed;
            private long siegeDeployed;
            /// <summary>
            /// This holds the summed power of killed and wounded troops, truncated to a whole
            /// number.
            /// </summary>
            private long totalPowerDelta;

            /// <summary>
            /// The four lists are created once here and their setters are private. Later
            /// recalculations therefore clear and refill the same list instances, and anything
            /// holding a list keeps seeing current rows.
            /// </summary>
            public CombatData()
            {
                InfantryCasualties = new NotifyList<PvETroopCasualtiesData>();
                RangedCasualties = new NotifyList<PvETroopCasualtiesData>();
                MountedCasualties = new NotifyList<PvETroopCasualtiesData>();
                SiegeCasualties = new NotifyList<PvETroopCasualtiesData>();
            }

            public NotifyList<PvETroopCasualtiesData> InfantryCasualties
            {
                get { return infantryCasualties; }
                private set
                {
                    SetProperty(ref infantryCasualties, value);
                }
            }

            /// <summary>
            /// Survived and wounded totals have private setters, so only CalculateDetails changes
            /// them; the deployed counts below are publicly settable.
            /// </summary>
            public long InfantryWoundedTotal
            {
                get { return infantryWoundedTotal; }
                private set
                {
                    SetProperty(ref infantryWoundedTotal, value);
                }
            }

            public long InfantrySurvivedTotal
            {
                get { return infantrySurvivedTotal; }
                private set
                {
                    SetProperty(ref infantrySurvivedTotal, value);
                }
            }

            public NotifyList<PvETroopCasualtiesData> RangedCasualties
            {
                get { return rangedCasualties; }
                private set
                {
                    SetProperty(ref rangedCasualties, value);
                }
            }

            public long RangedWoundedTotal
            {
                get { return rangedWoundedTotal; }
                private set
                {
                    SetProperty(ref rangedWoundedTotal, value);
                }
            }

            public long RangedSurvivedTotal
            {
                get { return rangedSurvivedTotal; }
                private set
                {
                    SetProperty(ref rangedSurvivedTotal, value);
                }
            }

            public NotifyList<PvETroopCasualtiesData> MountedCasualties
            {
                get { return mountedCasualties; }
                private set
                {
                    SetProperty(ref mountedCasualties, value);
                }
            }

            public long MountedWoundedTotal
            {
                get { return mountedWoundedTotal; }
                private set
                {
                    SetProperty(ref mountedWoundedTotal, value);
                }
            }

            public long MountedSurvivedTotal
            {
                get { return mountedSurvivedTotal; }
                private set
                {
                    SetProperty(ref mountedSurvivedTotal, value);
                }
            }

            public NotifyList<PvETroopCasualtiesData> SiegeCasualties
            {
                get { return siegeCasualties; }
                private set
                {
                    SetProperty(ref siegeCasualties, value);
                }
            }

            public long SiegeWoundedTotal
            {
                get { return siegeWoundedTotal; }
                private set
                {
                    SetProperty(ref siegeWoundedTotal, value);
                }
            }

            public long SiegeSurvivedTotal
            {
                get { return siegeSurvivedTotal; }
                private set
                {
                    SetProperty(ref siegeSurvivedTotal, value);
                }
            }

            public long TroopsDeployed
            {
                get { return troopsDeployed; }
                set
                {
                    SetProperty(ref troopsDeployed, value);
                }
            }

            public long InfantryDeployed
            {
                get { return infantryDeployed; }
                set
                {
                    SetProperty(ref infantryDeployed, value);
                }
            }

            public long RangedDeployed
            {
                get { return rangedDeployed; }
                set
                {
                    SetProperty(ref rangedDeployed, value);
                }
            }

            public long MountedDeployed
            {
                get { return mountedDeployed; }
                set
                {
                    SetProperty(ref mountedDeployed, value);
                }
            }

            public long SiegeDeployed
            {
                get { return siegeDeployed; }
                set
                {
                    SetProperty(ref siegeDeployed, value);
                }
            }

            public long TotalPowerDelta
            {
                get { return totalPowerDelta; }
                set
                {
                    SetProperty(ref totalPowerDelta, value);
                }
            }
            #endregion


            /// <summary>
            /// Pull out the details independent of the reporttype. Sorting of the troopdetails per combatclass happens here for NPV Deadspace and PvP.
            /// </summary>
            /// <param name="details"></param>
            public void CalculateDetails(Dictionary<DataID, CombatResolvedTroopDetails> details)
            {
                //ALL CLEAR LISTS
                InfantryCasualties.Clear();
                // Every total is reset before the loop, so calling CalculateDetails again with new
                // details replaces the earlier results instead of adding to them.
                InfantrySurvivedTotal = 0;
                InfantryWoundedTotal = 0;
                InfantryDeployed = 0;

                RangedCasualties.Clear();
                RangedSurvivedTotal = 0;
                RangedWoundedTotal = 0;
                RangedDeployed = 0;

                MountedCasualties.Clear();
                MountedSurvivedTotal = 0;
                MountedWoundedTotal = 0;
                MountedDeployed = 0;

                SiegeCasualties.Clear();
                SiegeSurvivedTotal = 0;
                SiegeWoundedTotal = 0;
                SiegeDeployed = 0;

                TotalPowerDelta = 0;
                TroopsDeployed = 0;
                // Power is summed in a double and only converted to a long once, after every entry
                // has been processed.
                double deployedPower = 0;



                // The lookup service is resolved from the service provider on each call rather
                // than cached on the object.
                TroopLookupService troopData = ServiceProvider.Current.GetService<TroopLookupService>();
                foreach (KeyValuePair<DataID, CombatResolvedTroopDetails> kvp in details)
                {
                    var unit = troopData.GetCombatUnitForID(kvp.Key);
                    // Each casualty row carries the unit's icon and tier with its survived and
                    // wounded counts. Killed and lost counts are used only in the deployed totals
                    // below.
                    var data = new PvETroopCasualtiesData(unit.Icon, kvp.Value.Survived, kvp.Value.Wounded, unit.Tier);

                    //Calc power diff
                    var troopDef = StaticDataProvider.Get<TroopTable>().Get((long)unit.DID);
                    // A troop with no TroopTable entry adds no power but is still counted in its
                    // class totals.
                    if (troopDef != null)
                    {
                        // Example: a troop with Power 5, 3 killed and 2 wounded adds 15 + 10 = 25.
                        // Lost and survived troops add no power.
                        deployedPower += troopDef.Power * kvp.Value.killed;
                        deployedPower += troopDef.Power * kvp.Value.Wounded;
                    }

                    // A unit whose CombatClass is none of these four cases adds only power; it
                    // gets no row and no counts.
                    switch (unit.CombatClass)
                    {
                        case CombatClass.Infantry:
                            // Each += below goes through a notifying setter, so every troop entry
                            // raises its own property-change events.
                            InfantryCasualties.Add(data);
                            InfantrySurvivedTotal += kvp.Value.Survived;
                            InfantryWoundedTotal += kvp.Value.Wounded;
                            // Deployed is the sum of all four outcomes; for example, 3 killed + 1
                            // lost + 10 survived + 2 wounded = 16.
                            InfantryDeployed += kvp.Value.killed + kvp.Value.Lost + kvp.Value.Survived + kvp.Value.Wounded;
                            TroopsDeployed += kvp.Value.killed + kvp.Value.Lost + kvp.Value.Survived + kvp.Value.Wounded;
                            break;
                        case CombatClass.Mounted:
                            MountedCasualties.Add(data);
                            MountedSurvivedTotal += kvp.Value.Survived;
                            MountedWoundedTotal += kvp.Value.Wounded;
                            MountedDeployed += kvp.Value.killed + kvp.Value.Lost + kvp.Value.Survived + kvp.Value.Wounded;
                            TroopsDeployed += kvp.Value.killed + kvp.Value.Lost + kvp.Value.Survived + kvp.Value.Wounded;
                            break;
                        case CombatClass.Ranged:
                            RangedCasualties.Add(data);
                            RangedSurvivedTotal += kvp.Value.Survived;
                            RangedWoundedTotal += kvp.Value.Wounded;
                            RangedDeployed += kvp.Value.killed + kvp.Value.Lost + kvp.Value.Survived + kvp.Value.Wounded;
                            TroopsDeployed += kvp.Value.killed + kvp.Value.Lost + kvp.Value.Survived + kvp.Value.Wounded;
                            break;
                        case CombatClass.Siege:
                            SiegeCasualties.Add(data);
                            SiegeSurvivedTotal += kvp.Value.Survived;
                            SiegeWoundedTotal += kvp.Value.Wounded;
                            // Unlike the three cases above, the siege case does not add to
                            // TroopsDeployed.
                            SiegeDeployed += kvp.Value.killed + kvp.Value.Lost + kvp.Value.Survived + kvp.Value.Wounded;
                            break;
                    }
                }
                // The cast truncates toward zero, so an accumulated 25.7 would become 25.
                TotalPowerDelta = (long)deployedPower;
            }
        }
        #endregion
    }
}
