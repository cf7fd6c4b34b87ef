/*
 * Names the categories a catalog entry can fall under; Default is 0, the unset value.
 */
using Turbine;
using Newtonsoft.Json;

namespace GameShared
{
	#region CatalogCategory enumeration

    public enum CatalogCategory
    {
		Default,
		Resources,
		War,
		Buff,
		Hot,
		Featured,
    }

    #endregion
}
