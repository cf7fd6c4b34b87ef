/*
 * Lists buff sources; lower-case and capitalised names such as research and Research are separate
 * values.
 */
using Turbine;
using Newtonsoft.Json;

namespace GameShared
{
	#region PropertyBuffSourceType enumeration

    public enum PropertyBuffSourceType
    {
		Default,
		Invalid,
		city,
		consumable,
		gear,
		research,
		seatofpower,
		talent,
		vip,
		Alliance,
		Chat,
		Equipment,
		ItemAffix,
		Research,
		Skill,
    }

    #endregion
}
