/*
 * Builds the player feed with six fixed subscribers and, on initialization, points each of them at
 * the signed-in account's player ID.
 */
using System.Security.Permissions;
using Turbine;
using Turbine.Logging;
using Turbine.Mgp.Accounts;
using Turbine.Mgp.SupportTickets;
using UnityEngine;
using GameClient;

public class PlayerFeed : Feed
{
    public PlayerFeed()
    {
        log = LogManager.GetLogger<PlayerFeed>();
        AddSubscriber(new AdminPlayerFeedSubscriber());
        AddSubscriber(new HealPlayerFeedSubscriber());
        AddSubscriber(new HomePlayerFeedSubscriber());
        AddSubscriber(new PropertiesInvalidatedPlayerFeedSubscriber());
        AddSubscriber(new MarchPlayerFeedSubscriber());
        AddSubscriber(new UpkeepPlayerFeedSubscriber());
    }

    public override void Initialize()
    {
        var playerid = ServiceProvider.Current.GetRequiredService<IAccountService>().PlayerId.Value;
        // The foreach casts every subscriber to PlayerFeedSubscriber, so adding a subscriber of
        // another type would throw InvalidCastException here.
        foreach (PlayerFeedSubscriber subscriber in GetSubscribers())
        {
            subscriber.SetPlayerID(playerid);
        }
    }
}
