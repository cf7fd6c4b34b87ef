/*
 * Two sealed request holders: one carries the march or rally id for single-item lookups, and the
 * other can supply a different session token for the by-owner lookup.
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

namespace MarchServiceClient
{
	public class GetMarchRequest : SealableObject
	{
		public long marchId;
	}

	public class GetMarchByOwnerRequest : SealableObject
	{
		public ISessionToken sessionToken;
		public string game = null;
	}
}
