/*
 * Written to JSON by name. Values run from 1 to 6, so Tier10 is 3, not 10, and no member is 0.
 */
using Turbine;
using Newtonsoft.Json;

namespace GameShared
{
	#region PricingTier enumeration

    [JsonConverter( typeof( Newtonsoft.Json.Converters.StringEnumConverter ) )]
	public enum PricingTier
    {
		Tier1 = 1,
		Tier5 = 2,
		Tier10 = 3,
		Tier20 = 4,
		Tier50 = 5,
		Tier100 = 6,
    }

    #endregion
}
