/*
 * Contract for the march service client covering marches and rallies: lookup by request, by owner
 * or by search, creating marches and rallies, joining a rally, recalling a march and kicking a
 * rally member. Every call returns a promise, and the kick call resolves to the raw REST response
 * instead of a typed body.
 */
using GameShared;
using GameShared.Map;
using Turbine.Mgp.Accounts;
using Turbine.Threading.Deferrable;
using Turbine.WebUtils;
using Turbine.Net.WebSockets;
using Newtonsoft.Json;

namespace MarchServiceClient
{
	public interface IMarchService
	{
		IPromise<GetMarchResponse> GetMarchDeferred(GetMarchRequest requestData);

		IPromise<GetMarchResponse> GetRallyDeferred(GetMarchRequest requestData);

		IPromise<MarchCollectionResponse> GetMarchByOwnerDeferred(GetMarchByOwnerRequest requestData);

		IPromise<CreateMarchResponse> CreateMarchDeferred(CreateMarchRequest requestData);

		IPromise<CreateMarchResponse> CreateRallyDeferred(CreateRallyRequest requestData);

		IPromise<CreateMarchResponse> JoinRallyDeferred(JoinRallyRequest requestData);

		IPromise<MarchCollectionResponse> SearchMarchesDeferred(SearchMarchesRequest requestData);

		IPromise<MarchResponseObject> RecallMarchDeferred(long marchID);

		IPromise<IRestResponse> KickRallyMemberDeferred(long rallyID, long marchID);
	}
}
