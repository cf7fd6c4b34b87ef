/*
 * Lists what can trigger a tutorial; None is 0, the default.
 */
using Turbine;
using Newtonsoft.Json;

namespace GameShared
{
	#region TutorialTriggeredOnType enumeration

    public enum TutorialTriggeredOnType
    {
		None,
		GameMode,
		PushPanel,
		BuildingLevel,
		Selection,
		Quest,
		MapNode,
		Allegiance,
    }

    #endregion
}
