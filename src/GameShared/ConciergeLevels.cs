/*
 * Holds the concierge level bands and checks their shape. Verify requires at least one band and a
 * first band with min spend 0. From the second band on, SLA and min spend must both strictly
 * increase and min spend must not be negative. For example, bands (1, 0), (2, 100), (3, 100) fail
 * only on the third, reported as 100 after 100.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(memberSerialization: MemberSerialization.OptIn)]
    public class ConciergeLevel
    {
        [JsonProperty(PropertyName = "SLA")]
        public int SLA;
        /// <summary>
        /// Min is written even when it is 0, which Verify requires of the first band.
        /// </summary>
        [JsonProperty(PropertyName = "Min", DefaultValueHandling = DefaultValueHandling.Include)]
        public int MinSpend;

        public ConciergeLevel(int sla, int min)
        {
            SLA = sla;
            MinSpend = min;
        }
    }

    [JsonObject(memberSerialization: MemberSerialization.OptIn)]
    public class ConciergeLevels : StaticDataObject
    {
        [JsonProperty]
        public List<ConciergeLevel> Levels;

        public ConciergeLevels()
        {
            Levels = new List<ConciergeLevel>();
        }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);

            if(Levels.Count == 0)
            {
                ec.Add("Empty concierge levels!");
                // Returns here because the checks below index Levels[0].
                return;
            }

            var firstLevel = Levels[0];

            if(firstLevel.MinSpend != 0)
            {
                ec.Add("First level band has to be exactly 0!");
            }

            // Each band is compared only with the one before it, so one out-of-order band yields
            // one message per failed rule.
            for(int i = 1; i < Levels.Count; i++)
            {
                var curr = Levels[i];
                var prev = Levels[i - 1];

                if(curr.SLA <= prev.SLA)
                {
                    ec.Add($"SLAs have to be strictly increasing! Found {curr.SLA} after {prev.SLA}");
                }

                if(curr.MinSpend < 0)
                {
                    ec.Add($"Min spend must be 0 or greater! Found {curr.MinSpend}");
                }

                if(curr.MinSpend <= prev.MinSpend)
                {
                    ec.Add($"Concierge levels have to have strictly increasing inputs! Found {curr.MinSpend} after {prev.MinSpend}");
                }
            }
        }
    }
}
