/*
 * Enumerates the outcomes an attack request can report. None is 0, and the rest are numbered in
 * declared order.
 */
namespace GameShared.Combat
{
    public enum AttackError
	{
		None,
		HasEnemyAllegianceShield,
		InvalidSelection,
		NoTroops,
		UnknownError,
		NoMarches,
		TooFarAway,
		UserCancelled,
		Bubbled,
		Cancelled,
		LimitReached,
		MarchInvalid,
		NoError,
		NodeIsNull,
		OutOfDistance,
		OutOfMarches,
		ServerError,
		WaitTimeNotMet,
	}
}
