using Turbine;
using Newtonsoft.Json;

namespace GameShared
{
	#region InventoryUpdateType enumeration

    /// <summary>
    /// Tells whether an inventory update replaces the whole inventory or only part of it.
    /// </summary>
    public enum InventoryUpdateType
    {
		Partial,
		Full,
    }

    #endregion
}
