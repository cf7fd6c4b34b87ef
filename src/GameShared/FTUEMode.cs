/*
 * Names the modes of the first-time flow; the default value is Invalid.
 */
using Turbine;
using Newtonsoft.Json;

namespace GameShared
{
	#region FTUEMode enumeration

    public enum FTUEMode
    {
		Invalid,
		KingdomMapIntro,
		CombatMapKL,
		CombatMapHome,
		City,
    }

    #endregion
}
