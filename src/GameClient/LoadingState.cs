namespace GameClient
{
	/// <summary>
	/// The steps of the game load, in the order RoninGame passes through them; LoadingProgressService
	/// shows a LocalizationToken for each.
	/// </summary>
	public enum LoadingState
	{
		NONE,
		STARTGAMELOAD,
		LANGUAGE,
		PLAYERINFOLOAD,
		FTUE,
		CITYBUNDLES,
		CITYPROMISE,
		CITY,
		COMBATMAPBUNDLES,
		COMBATMAPPROMISE,
		COMBATMAP,
		KINGDOMMAPBUNDLES,
		KINGDOMMAP,
		MAKEBUNDLESRESIDENT,
		RAISINGCURTAIN,
	}
}
