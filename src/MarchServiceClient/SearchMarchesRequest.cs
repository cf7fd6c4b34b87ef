/*
 * Sealed search input for SearchMarchesDeferred: the map id and the rectangle whose X, Y, Width
 * and Height become query parameters.
 */
using Turbine.Threading.Deferrable;
using Turbine.Net;
using Turbine.Net.WebSockets;
using Turbine.Unity;
using Turbine.WebUtils;
using Turbine.ComponentModel;
using Turbine.Mgp;
using Turbine.Mgp.Accounts;
using Turbine;
using GameShared;
using GameShared.Map;

namespace MarchServiceClient
{
	public class SearchMarchesRequest : SealableObject
	{
		public long mapId;
		public MapRect rect;
	}
}
