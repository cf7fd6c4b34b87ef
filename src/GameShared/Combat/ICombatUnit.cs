/*
 * Describes a combat unit's read-only stats, display strings and training requirements. TroopDef
 * implements it, backing each member with worksheet or JSON data.
 */
using System.Collections.Generic;

namespace GameShared.Combat
{
	public interface ICombatUnit
	{
		DataID DID { get; }
        int Attack { get; }
		int Defense { get; }
		int Health { get; }
		int Tier { get; }
		int Range { get; }
        string FriendlyName { get; }
        string Description { get; }
        CombatClass CombatClass { get; }
		string Icon { get; }
		string Image { get;  }
		int RequiredBuildingLevel { get; }
		int TrainingTime { get; }
		List<ItemQuantity> TrainingCosts { get; }
	}
}
