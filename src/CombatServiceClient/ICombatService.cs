/*
 * Contract for a combat service client that runs a test combat request and returns the result as a
 * promise.
 */
using Newtonsoft.Json;
using Turbine.ComponentModel;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Deferrable.Collections;
using Turbine.Mgp.Accounts;
using Turbine.Net.WebSockets;
using Turbine.WebUtils;
using GameShared;
using Turbine.Json;
using GameShared.Map;

namespace CombatServiceClient
{
	public interface ICombatService
	{
		IPromise<CombatTestResponse> TestCombatDeferred(CombatTestRequest request);
	}
}
