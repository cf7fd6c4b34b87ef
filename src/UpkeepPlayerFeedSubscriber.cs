/*
 * Handles the player feed's upkeep category: it registers the upkeep-triggered event type and
 * listens for it with UpkeepTriggeredEvent.HandleEvent.
 */
using GameShared;
using Turbine.Logging;

using GameClient;

public class UpkeepPlayerFeedSubscriber : PlayerFeedSubscriber
{
	public UpkeepPlayerFeedSubscriber()
	{
		log = LogManager.Current.GetLogger<UpkeepPlayerFeedSubscriber>();
	}

	public override string Category
	{
		get
		{
			return "upkeep";
		}
	}

	protected override void RegisterEventHandlers()
	{
		RegisterEventHandlerType<UpkeepTriggeredEvent>();
		EventDispatcher.AddListener<UpkeepTriggeredEvent>(UpkeepTriggeredEvent.HandleEvent);
	}
}
