/*
 * Lists actions on a map node with explicit values grouped mostly by tens, such as Attack at 10
 * with variants at 11 and 12. AttackResource is 171, one above GatherResource.
 */
using Turbine;
using Newtonsoft.Json;

namespace GameShared
{
	#region NodeActionType enumeration

    public enum NodeActionType
    {
		Default = 0,
		InfoMine = 1,
		InfoOther = 2,
		InfoMarch = 3,
		Attack = 10,
		AttackSeatOfPower = 11,
		AttackPlayer = 12,
		Scout = 20,
		ScoutSoP = 21,
		Camp = 30,
		Teleport = 40,
		TeleportInvite = 41,
		Enter = 50,
		Buffs = 60,
		Reinforce = 70,
		ReinforceView = 80,
		ResourceHelp = 90,
		GoToCity = 100,
		SeatOfPower = 110,
		Abdicate = 120,
		DeclareWar = 130,
		Instructions = 140,
		Occupy = 150,
		GoHome = 160,
		GatherResource = 170,
		AttackResource = 171,
    }

    #endregion
}
