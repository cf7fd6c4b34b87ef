/*
 * Defines the combat classes a unit can belong to. JSON writes them by name, and members that
 * differ only in case, such as Infantry and INFANTRY, are separate values.
 */
using Turbine;
using Newtonsoft.Json;

namespace GameShared.Combat
{
	#region CombatClass enumeration

    [JsonConverter( typeof( Newtonsoft.Json.Converters.StringEnumConverter ) )]
	public enum CombatClass
    {
		Infantry,
		Ranged,
		Mounted,
		Siege,
		Wall,
		Trap,
		Monster,
		Archer,
		Calvary,
		INFANTRY,
		MOUNTED,
		RANGED,
		SIEGE,
		TRAP,
		Invalid,
		Defense,
    }

    #endregion
}
