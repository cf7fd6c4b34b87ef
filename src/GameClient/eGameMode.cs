namespace GameClient
{
	/// <summary>
	/// The game's modes; each maps to the scenes that GameModeManager loads for it.
	/// Invalid, invalid and MODE_INVALID are one value: no mode.
	/// </summary>
	public enum eGameMode
	{
		Invalid = -1,
		invalid = Invalid,
		MODE_INVALID = Invalid,
		Loading = 0,
		Start,
		City,
		CombatMap,
		CombatMapEditor,
		Kingdom,
		FTUE,
		Disconnected,
	}
}
