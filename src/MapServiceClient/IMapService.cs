/*
 * Contract for the map service client: searching a map area, fetching the home location and the
 * client grid size, and subscribing or unsubscribing feed categories by command id. Every call
 * returns a promise.
 */
using System;
using System.Collections.Generic;
using GameShared.Map;
using GameShared;
using Turbine.Mgp.Accounts;
using Turbine.WebUtils;
using Turbine;
using Turbine.Threading.Deferrable;
using FeedServiceClient;
using Newtonsoft.Json;

namespace MapServiceClient
{
	public interface IMapService
	{
		IPromise<SearchMapResponse> SearchMapDeferred(long mapId, MapRect requestData);
		IPromise<GetMapHomeResponse> GetMapHomeDeferred();
		IPromise<ClientGridSizeResponse> GetClientGridSizeDeferred();
		IPromise SubscribeToMapFeedDeferred(Guid commandID, List<string> categories, MapRect location);
		IPromise UnsubscribeFromMapFeedDeferred(Guid commandID, List<string> categories);
    }
}
