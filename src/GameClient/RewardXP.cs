/*
 * Wraps an experience reward as its experience metadata record plus a quantity. It can be built
 * from a service Experience, a march event XP info, or a raw DID and amount, and each path looks
 * the definition up in the experience metadata table.
 */
using ServiceClients.Shared;
using GameShared;
using Turbine;

namespace GameClient
{
    public class RewardXP
    {
        public ExperienceMetadata ExperienceStaticData
        {
            get;
            private set;
        }

        public long Quantity
        {
            get;
            private set;
        }

        public RewardXP(Experience exp)
        {
            var experienceTable = StaticDataProvider.Get<ExperienceMetadataTable>();
            ExperienceStaticData = experienceTable.Get(exp.Def); 
            Quantity = exp.Quantity;
        }

        public RewardXP(MarchEventXPInfo info)
        {
            var experienceTable = StaticDataProvider.Get<ExperienceMetadataTable>();
            ExperienceStaticData = experienceTable.Get((long)info.XpDef); 
            Quantity = info.Quantity;
        }

        /// <summary>
        /// The DID is looked up in the experience table, so it has to name an experience definition
        /// whatever its parameter name says.
        /// </summary>
        public RewardXP(DataID currencyDID, long amount)
        {
            var experienceTable = StaticDataProvider.Get<ExperienceMetadataTable>();
            ExperienceStaticData = experienceTable.Get((long)currencyDID); 
            Quantity = amount;
        }
    }
}
