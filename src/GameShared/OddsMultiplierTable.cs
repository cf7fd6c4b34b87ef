/*
 * Looks up an OddsMultiplier row by DataID and hands the random multiplier roll to it; Verify adds
 * nothing beyond the base table checks.
 */
using System;
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class OddsMultiplierTable : StaticDataObjectTable<OddsMultiplier>
    {
        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);
        }

        public int CalculateMultiplier(DataID oddsMultDID)
        {
            OddsMultiplier oddsMult = null;
            Objects.TryGetValue(oddsMultDID, out oddsMult);

            // An unknown ID throws instead of returning a default multiplier.
            if(oddsMult == null)
            {
                throw new Exception($"{oddsMultDID} is not in the OddsMultiplierTable");
            }

            return oddsMult.CalculateMultiplier();
        }
    }
}
