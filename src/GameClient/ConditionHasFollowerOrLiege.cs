/*
 * Answers a client condition about the player's allegiance. parameters[0] names Follower, Liege or
 * Any, and the check reads the current allegiance's bannermen data to match. With no bannermen
 * data the condition is never met.
 */
using System;
using GameShared.ClientLogic;
using GameClient.Allegiance;

namespace GameClient
{
    internal class ConditionHasFollowerOrLiege : IClientConditionLogic
    {
        enum AllegianceMemberType
        {
            Invalid = 0,
            Follower,
            Liege,
            Any
        }

        public bool MeetsCondition(string[] parameters)
        {
            var allegiance = AllegianceModel.Current.MyAllegiance.Bannermen;
            if (allegiance == null)
            {
                return false;
            }

            // A name that fails to parse leaves Invalid in place, so the switch reaches the
            // default case and throws, naming the bad parameter.
            var allegianceMemberType = AllegianceMemberType.Invalid;
            try
            {
                allegianceMemberType = (AllegianceMemberType)Enum.Parse(typeof(AllegianceMemberType), parameters[0]);
            }
            catch
            {
                
            }

            switch (allegianceMemberType)
            {
                case AllegianceMemberType.Follower:
                    // Follower means at least one vassal is present, and Liege means a liege is
                    // set.
                    return allegiance.Vassals.Count > 0;
                case AllegianceMemberType.Liege:
                    return allegiance.Liege != null;
                case AllegianceMemberType.Any:
                    return allegiance.HasFollowerOrLiege;
                default:
                    throw new InvalidOperationException("Non-supported bannerman type " + parameters[0]);
            }
        }
    }
}
