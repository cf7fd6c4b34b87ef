/*
 * Lists the kinds of action a building can carry out. Values are implicit, so Decoration is 0, and
 * inserting a member renumbers every later one.
 */
using Turbine;
using Newtonsoft.Json;

namespace GameShared
{
	#region BuildingActionType enumeration

    public enum BuildingActionType
    {
		Decoration,
		CityBuff,
		Train,
		BoostItem,
		BoostMTX,
		Harvest,
		Heal,
		Build,
		StorageBox,
		Forge,
		Shrine,
		Resources,
		Research,
		CityDefense,
		DailyReward,
    }

    #endregion
}
