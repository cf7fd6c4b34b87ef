/*
 * Pairs probabilities with reward multipliers and picks one multiplier at random.
 * ReadFromExcelWorksheet zips the odds and multiplier collections into OddMultiplier pairs by
 * index. Verify checks that each odd is non-negative and that the odds sum to at most 1.
 * CalculateMultiplier walks the cumulative odds against a random roll.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameShared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class OddMultiplier
    {
        [JsonProperty]
        public float Odd { get; set; }

        [JsonProperty]
        public int Multiplier { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    [WorksheetExtraHeaders(ODD, MULTIPLIER)]
    public class OddsMultiplier : StaticDataObject, IStaticDataObject
    {
        private const string ODD = "{{Odds \\d*}}";
        private const string MULTIPLIER = "{{Multiplier \\d*}}";

        [JsonProperty]
        public List<OddMultiplier> OddsMultipliers { get; private set; }

        public override string MainSheet { get { return "Main"; } }

        public override void Verify(ErrorCollector ec)
        {
            base.Verify(ec);

            float totalOdds = 0.0f;
            for (int i = 0; i < OddsMultipliers.Count; i++)
            {
                if(OddsMultipliers[i].Odd < 0.0f)
                {
                    ec.Add("Odd is less than 0");
                }
                totalOdds += OddsMultipliers[i].Odd;
            }

            if(totalOdds > 1.0f)
            {
                ec.Add("Odds add up to greater than 1");
            }
        }

        public override void ReadFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
        {
            base.ReadFromExcelWorksheet(reader, ec);

            List<OddMultiplier> oddMultiplierList = new List<OddMultiplier>();

            // Both collections are read under their header patterns, and the pair at index i takes
            // element i of each list.
            List<float> oddList = reader.GetCollection<float>(ODD, true);
            List<int> multiplierList = reader.GetCollection<int>(MULTIPLIER, true);

            for(int i = 0; i < oddList.Count; i++)
            {
                OddMultiplier newOddMult = new OddMultiplier();
                newOddMult.Odd = oddList[i];
                newOddMult.Multiplier = multiplierList[i];

                oddMultiplierList.Add(newOddMult);
            }
            OddsMultipliers = oddMultiplierList;
        }

        public int CalculateMultiplier()
        {
            Random rng = new Random();

            // The roll is one of 0.00 to 0.99 in steps of 0.01. With odds 0.2 and 0.5, a roll of
            // 0.45 passes the first cumulative bound of 0.2, lands under 0.7 and returns the
            // second multiplier. A roll of 0.85 exceeds every bound and falls through to 1.
            float roll = rng.Next(0, 100) / 100.0f;

            float currentRange = 0.0f;

            for(int i = 0; i < OddsMultipliers.Count; i++)
            {
                 currentRange += OddsMultipliers[i].Odd;
                 if (roll <= currentRange)
                 {
                    return OddsMultipliers[i].Multiplier;
                 }
            }

            // Any probability left over when the odds sum below 1 yields a neutral multiplier of
            // 1.
            return 1;
        }
    }
}
