/*
 * Builds a PvE camp definition from worksheet rows and checks it against other static data tables.
 * A definition row fills the camp fields and opens its first level. Rows whose Camp Key is "*"
 * open further levels, and rows whose Camp Key is ">" add troops to the most recently opened
 * level, so rows must be fed in sheet order. Verify then checks the health class rule, every troop
 * entry and every level's reward.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Turbine;

namespace GameShared.Combat
{
    [JsonObject(MemberSerialization.OptIn)]
    [WorksheetExtraHeaders(new [] {
        TROOP_KEY,
        QUANTITY,
        LEVEL,
        REWARD
    })]
    public class PvECampDef
    {
        // These are the allowed values of HealthClass, and VerifyHealthClass matches the string
        // against these names exactly.
        public enum PvECampDefHealthClass
        {
            OneShot,
            Attrition,
            HealthBarPower,
            HealthBarFixed
        };

        [JsonProperty]
        [WorksheetField(CAMP_KEY)]
        public DataID DID;

        [JsonProperty]
        [WorksheetField(FRIENDLY_NAME)]
        public string FriendlyName;

        // Holds troops per level number and is filled by the row readers rather than by a
        // worksheet field.
        [JsonProperty]
        public Dictionary<int, IList<TroopQuantity>> Levels;

        // Holds reward info per level number. Every level number opened by
        // ReadLevelRowFromExcelWorksheet gets an entry here and in Levels.
        [JsonProperty]
        public Dictionary<int, PvECampLevelInfo> InfoByLevel;

        [JsonProperty]
        [WorksheetField(HEALTH_CLASS)]
        public string HealthClass;

        [JsonProperty]
        [WorksheetField(STARTING_HEALTH)]
        public float StartingHealth;

        [JsonProperty]
        [WorksheetField(HEALING_COOLDOWN_TIME)]
        public float HealingCooldownTime;

        [JsonProperty]
        [WorksheetField(HEALING_RATE)]
        public float HealingRate;

        [JsonProperty]
        [WorksheetField(REQUIRED_VICTORIES)]
        public int RequiredVictories;

        // Holds the level number from the last definition or level row, and troop rows use it to
        // choose which list they join.
        private int currentLevel;

        const string CAMP_KEY = "Camp Key";
        const string FRIENDLY_NAME = "Friendly Name";
        const string HEALTH_CLASS = "Health Class";
        const string REQUIRED_VICTORIES = "Required Victories";
        const string STARTING_HEALTH = "Starting Health";
        const string HEALING_COOLDOWN_TIME = "Healing Cooldown Time";
        const string HEALING_RATE = "Healing Rate";
        const string TROOP_KEY = "Troop Key";
        const string QUANTITY = "Quantity";
        const string LEVEL = "Level";
        const string REWARD = "Reward";

        public PvECampDef()
        {
            Levels = new Dictionary<int,IList<TroopQuantity>>();
            InfoByLevel = new Dictionary<int, PvECampLevelInfo>();
        }

        public static bool IsTroopRow(WorksheetReader reader)
        {
            return reader.GetString(CAMP_KEY, "").Equals(">");
        }

        public static bool IsLevelRow(WorksheetReader reader)
        {
            return reader.GetString(CAMP_KEY, "").Equals("*");
        }

        public void ReadDefinitionRowFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
        {
            // The definition row also carries the first level, so it is read a second time as a
            // level row.
            WorksheetUtils.Populate(reader, this);
            ReadLevelRowFromExcelWorksheet(reader, ec);
        }

        public void ReadLevelRowFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
        {
            // Int32.Parse throws when the Level cell is empty or is not a whole number.
            currentLevel = Int32.Parse(reader.GetString(LEVEL, ""));
            if (!Levels.ContainsKey(currentLevel))
            {
                Levels[currentLevel] = new List<TroopQuantity>();
            }
            PvECampLevelInfo info = new PvECampLevelInfo();
            WorksheetUtils.Populate(reader,info);
            // On a repeated level number, the first reward info is kept and an error is added.
            // currentLevel still moves to that number, so the troop rows that follow join the
            // existing list for that level.
            if (!InfoByLevel.ContainsKey(currentLevel))
            {
                InfoByLevel[currentLevel] = info;
            }
            else
            {
                ec.Add(string.Format("PvECamp [{0}], Level [{1}] occurs more than once!", DID.Name, currentLevel));
            }
        }

        public void ReadTroopRowFromExcelWorksheet(WorksheetReader reader, ErrorCollector ec)
        {
            TroopQuantity trpQ = new TroopQuantity();
            WorksheetUtils.Populate(reader, trpQ);
            // Levels must already hold a list for currentLevel, which a preceding definition or
            // level row provides; otherwise the dictionary indexer throws KeyNotFoundException.
            Levels[currentLevel].Add(trpQ);
        }

        private void VerifyHealthClass(ErrorCollector ec)
        {
            // Enum.Parse throws when HealthClass is null or is not one of the enum names, which
            // stops Verify before any other check runs.
            PvECampDefHealthClass hc = (PvECampDefHealthClass) Enum.Parse(typeof (PvECampDefHealthClass), HealthClass);
            // Only HealthBarFixed camps need a win count, so for example RequiredVictories 0 on
            // such a camp is reported.
            if (hc == PvECampDefHealthClass.HealthBarFixed && !(RequiredVictories > 0))
            {
                ec.Add(
                    string.Format(
                        "HealthBarFixed PvE camps must have a positive value for Required Victories [{0}]",
                        RequiredVictories));
            }
        }

        public void Verify(ErrorCollector ec)
        {
            VerifyHealthClass(ec);
            var troopTable = StaticDataProvider.Get<TroopTable>();
            var trapTable = StaticDataProvider.Get<TrapTable>();
            foreach (var pair in Levels)
            {
                int levelnum = pair.Key;
                IList<TroopQuantity> trpQs = pair.Value;
                foreach (TroopQuantity tq in trpQs)
                {
                    DataID trpID = tq.TroopID;
                    // An ID passes if either the trap table or the troop table returns an entry
                    // for it.
                    if (trapTable.Get(trpID) == null && troopTable.Get(trpID) == null)
                    {
                        ec.Add(string.Format("PvECamp [{0}], Level [{1}], Troop [{2}] is neither a troop nor a trap.",
                               DID.Name,
                               levelnum,
                               trpID.Name));
                    }
                    if (!(tq.Quantity > 0))
                    {
                        ec.Add(string.Format("PvECamp [{0}], Level [{1}], Troop [{2}] invalid quantity [{3}]",
                               DID.Name,
                               levelnum,
                               trpID.Name,
                               tq.Quantity));
                    }
                }
            }
            var rewardTable = StaticDataProvider.Get<RewardTable>();
            foreach (var pair in InfoByLevel)
            {
                var levelnum = pair.Key;
                PvECampLevelInfo level = pair.Value;
                // A reward equal to DataID.Invalid is reported as missing, and any other reward
                // must exist in the RewardTable.
                if (level.Reward == DataID.Invalid)
                {
                    ec.Add(string.Format("PvECamp [{0}], Level [{1}] reward missing.",
                           DID.Name,
                           levelnum));
                }
                else if (rewardTable.Get(level.Reward) == null)
                {
                    ec.Add(string.Format("PvECamp [{0}], Level [{1}] reward [{2}] is not in the RewardTable.",
                           DID.Name,
                           levelnum,
                           level.Reward.Name));
                }
            }
        }

        // Holds the per-level data read from the same row as the level number, which here is only
        // the reward.
        [JsonObject(MemberSerialization.OptIn)]
        public class PvECampLevelInfo
        {
            [JsonProperty]
            [WorksheetField(REWARD)]
            public DataID Reward;
        }
    }
}
