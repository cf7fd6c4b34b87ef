/*
 * Listens on the player feed's system category for properties-invalidated events, logging each
 * message before handing it to the base handler. Subscribe and Unsubscribe each send a request to
 * the property cache service with a fresh command ID and return that ID at once. The request
 * completes later, and a failure is only logged, not rethrown.
 */
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;

using Turbine;
using Turbine.Logging;
using Turbine.Threading.Deferrable;

using PropertyCacheServiceClient;

using GameClient;

public class PropertiesInvalidatedPlayerFeedSubscriber : PlayerFeedSubscriber
{
	public PropertiesInvalidatedPlayerFeedSubscriber()
	{
		log = LogManager.Current.GetLogger<PropertiesInvalidatedPlayerFeedSubscriber>();
	}

	public override string Category
	{
		get
		{
			return "system";
		}
	}

	protected override void RegisterEventHandlers()
	{
		RegisterEventHandlerType<PropertiesInvalidatedEvent>();
	}

	public override void OnMessage(JToken feedEvent, Guid feedId, string category)
	{
		log.Debug("Properties Invalidated event received");

		base.OnMessage(feedEvent, feedId, category);
	}

	public override Guid Subscribe()
	{
		Guid commandID = Guid.NewGuid();
		log.Info("{0} feed requested connection with Guid {1}", FeedName, commandID);

		ServiceProvider.Current.GetRequiredService<PropertyCacheService>().SubscribeToPropertyFeedDeferred(commandID,
			new List<string> { Category })
			.Catch(ex => {
				log.Error("Failed To Subscribe to PlayerPersistentFeed! {0}", ex);
			});
		return commandID;
	}

	/// <summary>
	/// Unlike Subscribe, this logs nothing when the request is made.
	/// </summary>
	public override Guid Unsubscribe()
	{
		Guid commandID = Guid.NewGuid();
		ServiceProvider.Current.GetRequiredService<PropertyCacheService>().UnsubscribeFromPropertyFeedDeferred(commandID,
			new List<string>() { Category })
			.Catch(ex => {
				log.Error("Failed to unsubscribe from PlayerPersistentFeed! {0}", ex);
			});
		return commandID;
	}
}
