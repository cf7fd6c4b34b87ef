/*
 * How often a purchase may be made; Unlimited is the default, 0.
 */
using Turbine;
using Newtonsoft.Json;

namespace GameShared
{
	#region PurchaseFrequency enumeration

    public enum PurchaseFrequency
    {
		Unlimited,
		Once,
		Daily,
    }

    #endregion
}
