/*
 * The constructor computes the report text at once, then recomputes it and raises MessageUpdated
 * each time the feed event reports an update. The nested CombatData holds one side's identity and
 * its troop figures. CalculateDetails rebuilds those figures by sorting each unit's results into
 * TroopGroup totals by combat class. Every figure goes through SetProperty, so bound views see
 * each change.
 */
using System;
using System.Collections.Generic;
using FeedServiceClient;
using GameShared;
using GameShared.Combat;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;

namespace GameClient
{
    /// <summary>
    /// A combat report made from one combat feed event. Its text is worked out by UpdateMessage when
    /// the message is made and whenever the event is updated; the per-side figures by
    /// CalculateDetails, when a panel shows the report.
    /// </summary>
    public abstract class CombatMessage<T> : CombatMessage, IMessage, ICombatMessage where T : FeedEventData
    {
        /// <summary>
        /// Raised only after UpdateMessage has run, so handlers read the new text.
        /// </summary>
        public event EventHandler MessageUpdated;

        protected CombatMessage(T eventData)
            : base(eventData)
        {
            // This runs in the base constructor, before a derived constructor's own body.
            // Overrides must therefore work from the event data alone, and must also cope with a
            // null event, since this call is not guarded.
            UpdateMessage();
            if (eventData != null)
            {
                eventData.Updated += EventData_Updated;
            }
        }

        public T EventData
        {
            // A null FeedEventData gives null. A non-null value that is not a T throws
            // InvalidCastException.
            get { return (T)FeedEventData; }
        }

        protected abstract void UpdateMessage();

        private void EventData_Updated(object sender, EventArgs e)
        {
            // The text is recomputed before the event is raised, so listeners never see the old
            // text.
            UpdateMessage();
            MessageUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// One participant's (or one side's) figures of a battle: who they are, and their troops and
        /// traps by combat class.
        /// </summary>
        public new class CombatData : NotificationObject
        {
            private string name;
            private string tag;
            private Guid playerId;
            private BannerDesc banner;
            private long totalPowerDelta;

            /// <summary>
            /// The six groups are created only here; their setters are private and the groups are
            /// later only cleared. Views bound to a group object therefore stay bound across
            /// recalculations.
            /// </summary>
            public CombatData()
            {
                Infantry = new TroopGroup();
                Ranged = new TroopGroup();
                Mounted = new TroopGroup();
                Siege = new TroopGroup();
                // Troops is a combined group. Infantry, ranged and mounted units are added to it
                // as well as to their own group.
                Troops = new TroopGroup();
                Traps = new TroopGroup();
            }

            public string Name
            {
                get { return name; }
                set { SetProperty(ref name, value, "Name"); }
            }

            public string Tag
            {
                get { return tag; }
                set { SetProperty(ref tag, value, "Tag"); }
            }

            public Guid PlayerId
            {
                get { return playerId; }
                set { SetProperty(ref playerId, value, "PlayerId"); }
            }

            public BannerDesc Banner
            {
                get { return banner; }
                set { SetProperty(ref banner, value, "Banner"); }
            }

            public TroopGroup Infantry { get; private set; }

            public TroopGroup Ranged { get; private set; }

            public TroopGroup Mounted { get; private set; }

            public TroopGroup Siege { get; private set; }

            /// <summary>
            /// Infantry, ranged and mounted together (siege engines and traps are counted apart).
            /// </summary>
            public TroopGroup Troops { get; private set; }

            public TroopGroup Traps { get; private set; }

            /// <summary>
            /// The power of the troops killed and wounded.
            /// </summary>
            public long TotalPowerDelta
            {
                get { return totalPowerDelta; }
                set { SetProperty(ref totalPowerDelta, value, "TotalPowerDelta"); }
            }

            /// <summary>
            /// Sorts one participant's per-troop-type results into the groups; earlier figures are
            /// cleared first.
            /// </summary>
            public void CalculateDetails(Dictionary<DataID, CombatResolvedTroopDetails> details)
            {
                // Clearing first means calling this twice with the same details gives the same
                // totals, not doubled ones.
                Infantry.Clear();
                Ranged.Clear();
                Mounted.Clear();
                Siege.Clear();
                Troops.Clear();
                Traps.Clear();

                // Power is accumulated as a double, and the cast at the end truncates toward zero.
                double lostPower = 0;
                TroopLookupService troopData = ServiceProvider.Current.GetService<TroopLookupService>();
                foreach (KeyValuePair<DataID, CombatResolvedTroopDetails> kvp in details)
                {
                    ICombatUnit unit = troopData.GetCombatUnitForID(kvp.Key);
                    CombatResolvedTroopDetails result = kvp.Value;

                    // A unit with no TroopTable entry is still sorted into its groups but adds no
                    // power.
                    var troopDef = StaticDataProvider.Get<TroopTable>().Get((long)unit.DID);
                    if (troopDef != null)
                    {
                        // Example: a troop of Power 4 with 10 killed and 5 wounded adds 40 + 20 =
                        // 60. Lost and survived counts add nothing.
                        lostPower += troopDef.Power * result.killed;
                        lostPower += troopDef.Power * result.Wounded;
                    }

                    // A combat class with no case here updates no group, but its power was already
                    // added above.
                    switch (unit.CombatClass)
                    {
                        case CombatClass.Infantry:
                            Infantry.Add(unit, result);
                            Troops.Add(unit, result);
                            break;
                        case CombatClass.Ranged:
                            Ranged.Add(unit, result);
                            Troops.Add(unit, result);
                            break;
                        case CombatClass.Mounted:
                            Mounted.Add(unit, result);
                            Troops.Add(unit, result);
                            break;
                        case CombatClass.Siege:
                            Siege.Add(unit, result);
                            break;
                        case CombatClass.Trap:
                            Traps.Add(unit, result);
                            break;
                    }
                }
                // Set once after the loop, so there is a single change notification for the power
                // total.
                TotalPowerDelta = (long)lostPower;
            }
        }

        /// <summary>
        /// Totals of a group of troop types, with one casualty line per type.
        /// </summary>
        public class TroopGroup : NotificationObject
        {
            private long deployed;
            private long killedTotal;
            private long survivedTotal;
            private long woundedTotal;

            public TroopGroup()
            {
                Casualties = new NotifyList<PvETroopCasualtiesData>();
            }

            public NotifyList<PvETroopCasualtiesData> Casualties { get; private set; }

            /// <summary>
            /// Killed, lost, survived and wounded together.
            /// </summary>
            public long Deployed
            {
                get { return deployed; }
                set { SetProperty(ref deployed, value, "Deployed"); }
            }

            /// <summary>
            /// Killed and lost.
            /// </summary>
            public long KilledTotal
            {
                get { return killedTotal; }
                set { SetProperty(ref killedTotal, value, "KilledTotal"); }
            }

            public long SurvivedTotal
            {
                get { return survivedTotal; }
                set { SetProperty(ref survivedTotal, value, "SurvivedTotal"); }
            }

            public long WoundedTotal
            {
                get { return woundedTotal; }
                set { SetProperty(ref woundedTotal, value, "WoundedTotal"); }
            }

            public void Clear()
            {
                Casualties.Clear();
                Deployed = 0;
                KilledTotal = 0;
                SurvivedTotal = 0;
                WoundedTotal = 0;
            }

            public void Add(ICombatUnit unit, CombatResolvedTroopDetails result)
            {
                // Adds one casualty line per call. The line carries the survived and wounded
                // counts and the tier, not the killed or lost counts.
                Casualties.Add(new PvETroopCasualtiesData(unit.Icon, result.Survived, result.Wounded, unit.Tier));
                // Example: killed 3, lost 2, survived 10 and wounded 5 give Deployed 20,
                // KilledTotal 5, SurvivedTotal 10 and WoundedTotal 5. Each += goes through a
                // setter, so every total raises its own notification.
                Deployed += result.killed + result.Lost + result.Survived + result.Wounded;
                KilledTotal += result.killed + result.Lost;
                SurvivedTotal += result.Survived;
                WoundedTotal += result.Wounded;
            }
        }
    }
}
