/*
 * Lists the kinds of inventory update. Partial is 0, and Full and FULL are separate values.
 */
using Turbine;
using Newtonsoft.Json;

namespace GameShared
{
	#region InventoryUpdateType enumeration

    public enum InventoryUpdateType
    {
		Partial,
		Full,
		Absolute,
		AutoInventory,
		Cancelled,
		DirectUpdate,
		FULL,
		Force,
		FullBagOverwrite,
		FullRefresh,
		Healed,
		LocalSimulation,
		None,
		OTHER,
		Replace,
		RewardBox,
		ServerDidUpdate,
		Set,
		Used,
    }

    #endregion
}
