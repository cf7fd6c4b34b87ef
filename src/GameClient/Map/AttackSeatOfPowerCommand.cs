/*
 * Attack command for seats of power that adds a shield check ahead of the base attack checks. It
 * reads the seat's metadata entry. The seat counts as bubbled when the bubble allegiance id is
 * non-empty, differs from the local allegiance leader's id, and has not expired. A bubbled seat
 * returns Bubbled; otherwise the base class decides.
 */
using System;
using Turbine;
using Turbine.Threading.Deferrable;
using GameClient.Allegiance;
using GameShared.Combat;
using GameShared.Map;
using GameClient.Map;
using GameClient.SeatsOfPower;
using GameShared;

namespace GameClient.Map
{
    public class AttackSeatOfPowerCommand : AttackCommandBase
    {
        public AttackSeatOfPowerCommand()
        {
        }

        protected override IPromise<AttackError> CanAttackDeferred(IMapObject selection)
        {
            var indexEntry = GetSeatOfPowerMetadataDeferred(selection).Then(Scheduler, (entry) =>
            {
                // Example: a bubble held by another leader that expires later returns Bubbled. The
                // same bubble after its expiration time returns None, so the base checks run.
                bool bubbling = entry.BubbleAllegianceID != Guid.Empty && entry.BubbleAllegianceID != GetAllegianceLeaderID() && entry.BubbleExpirationTime > DateTimeService.Current.UtcNow;

                return bubbling ? AttackError.Bubbled : AttackError.None;
            });

            // ThenWaitFor chains the next promise, so the base class's deferred result replaces
            // None. Any other error is returned as an already-resolved promise.
            return indexEntry.ThenWaitFor(Scheduler, (error) =>
            {
                if (error == AttackError.None)
                {
                    return base.CanAttackDeferred(selection);
                }
                else
                {
                    return Promise<AttackError>.FromValue(error);
                }
            });
        }

        private Guid GetAllegianceLeaderID()
        {
            var model = AllegianceModel.Current;
            AllegiancePlayer myAllegiance = model.MyAllegiance;
            // Guid.Empty when there is no allegiance or no leader. Then any non-empty bubble id
            // counts as a different allegiance.
            return myAllegiance != null && myAllegiance.AllegianceLeader != null ? myAllegiance.AllegianceLeader.PlayerID : Guid.Empty;
        }

        private IPromise<SeatsOfPowerModelEntry> GetSeatOfPowerMetadataDeferred(IMapObject selection)
        {
            var meta = ServiceProvider.Current.GetRequiredService<SeatsOfPowerModel>();
            // The entry is keyed by the selection's TypeID and wrapped in an already-resolved
            // promise.
            return Promise<SeatsOfPowerModelEntry>.FromValue(meta.GetOrCreateEntry(selection.TypeID));
        }
    }
}
