/*
 * Registers the game client's remote side in one extension method. It first reserves a locator
 * entry for each row of the reservation table, then adds singletons for the JSON, websocket,
 * account, REST, feed, service-client and log services. Several interfaces are registered through
 * factories that resolve the concrete singleton, so both lookups share one instance. Nothing here
 * links the table to the singleton list, so a new service client needs a table row and its own
 * registration separately.
 */
using System;
using Newtonsoft.Json;
using Turbine;
using Turbine.Client;
using Turbine.DependencyInjection;
using Turbine.Mgp;
using Turbine.Net.WebSockets;
using Turbine.WebUtils;
using Guard = Turbine.Guard;

namespace GameClient
{
	public static partial class IServiceCollectionExtensions
	{
		/// <summary>
		/// Every service name the game's clients look up in the service locator, with the key of
		/// the environment property that holds its endpoint.
		/// </summary>
		private static readonly string[,] RemoteServiceReservations =
		{
			{ MgpServices.Authentication, "auth" },
			{ MgpServices.IdMap, "idmap" },
			{ MgpServices.LogUpload, "logupload" },
			{ MgpServices.SupportTicket, "supportticket" },
			{ "event", "event" },
			{ FeedServiceClient.FeedService.ServiceId, "feed" },
			{ RipcordServiceClient.RipcordService.ServiceId, "ripcord" },
			{ GamePlayerInfoServiceClient.GamePlayerInfoService.ServiceId, "game-player-info" },
			{ PlayerInfoServiceClient.PlayerInfoService.ServiceId, "playerinfo" },
			{ PropertyCacheServiceClient.PropertyCacheService.ServiceId, "property-cache" },
			{ QuestServiceClient.QuestService.ServiceId, "quest" },
			{ MapServiceClient.MapService.ServiceId, "map" },
			{ MarchServiceClient.MarchService.ServiceId, "march" },
			{ MarchServiceClient.MarchService.MarchValidationServiceId, "march-validation" },
			{ ScoutingServiceClient.ScoutingService.ServiceId, "scouting" },
			{ HealingServiceClient.HealingService.ServiceId, "healing" },
			{ StaminaServiceClient.StaminaService.ServiceId, "stamina" },
			{ AllegianceServiceClient.AllegianceService.ServiceId, "allegiance" },
			{ OfferServiceClient.OfferService.ServiceId, "offer" },
			{ ChatServiceClient.ChatService.ServiceId, "chat" },
			{ ItemServiceClient.ItemService.ServiceId, "item" },
			{ TroopServiceClient.TroopService.ServiceId, "troop" },
			{ BuildingServiceClient.BuildingService.ServiceId, "building" },
			{ BoostServiceClient.BoostService.ServiceId, "boost" },
			{ CraftingServiceClient.CraftingService.ServiceId, "crafting" },
			{ ResearchServiceClient.ResearchService.ServiceId, "research" },
			{ HarvestServiceClient.HarvestService.ServiceId, "harvest" },
			{ RallyServiceClient.RallyService.ServiceId, "rally" },
			{ SeatOfPowerServiceClient.SeatOfPowerService.ServiceId, "seats-of-power" },
			{ TeleportServiceClient.TeleportService.ServiceId, "teleport" },
			{ DailyRewardServiceClient.DailyRewardsService.ServiceId, "daily-reward" },
			{ ReferralServiceClient.ReferralService.ServiceId, "referral" },
			{ ActivitySchedulerServiceClient.ActivitySchedulerService.ServiceId, "activity-scheduler" },
			{ InGameStoreServiceClient.InGameStoreService.ServiceId, "ingamestore" },
			{ PushNotificationServiceClient.PushNotificationService.ServiceId, "push" },
			{ CombatServiceClient.CombatService.ServiceId, "combat" },
		};

		/// <summary>
		/// Registers what the game needs to talk to its servers: JSON settings, websockets, the
		/// account service and its providers, the service locator with its reservations (filled by
		/// RemoteInterfaceService once the environment is known), the REST client, the feed
		/// service, every service client, logs, log upload and support tickets.
		/// </summary>
		public static IServiceCollection AddRemoteServices(this IServiceCollection serviceCollection)
		{
			// Throws on null before anything is registered.
			Guard.Argument.IsNotNull(serviceCollection, "serviceCollection");

			// JSON
			serviceCollection.Configure<JsonSerializerSettings>(ConfigureJsonSerializerSettings);
			// Registered through a factory method rather than constructed here.
			serviceCollection.AddSingleton<JsonSerializer>(CreateJsonSerializer);

			// Websockets
			serviceCollection.AddWebSocketSharpFactory(ConfigureWebSocket);

			// Security and accounts
			serviceCollection.AddRsaKeyProvider();
			serviceCollection.AddMgpAccountService(ConfigureAccountService);
			serviceCollection.AddAnonymousAccountProvider();
			serviceCollection.AddFacebookAccountProvider();
			serviceCollection.AddGameCenterAccountProvider();
			serviceCollection.AddGooglePlayAccountProvider();
			serviceCollection.AddWbidAccountProvider();

			// Service locator
			for (int i = 0; i < RemoteServiceReservations.GetLength(0); ++i)
			{
				// Column 0 is the service name and column 1 the environment property key.
				// GetLength(0) is the row count, 36 here. Example: one row reserves
				// MapService.ServiceId under "map".
				serviceCollection.AddMgpServiceLocatorReservation(RemoteServiceReservations[i, 0], RemoteServiceReservations[i, 1]);
			}
			// The logs entry is reserved by its own call, outside the table.
			serviceCollection.AddLogsService("logs");
			serviceCollection.AddMgpServiceLocator();

			// Fills the service locator when the bootstrapper has configured the environment; the
			// bootstrapper-managed registration hands out the same instance.
			serviceCollection.Configure<RemoteInterfaceServiceOptions>(ConfigureRemoteInterfaceService);
			// Registered as itself first, so the factory on the next line has a singleton to
			// resolve.
			serviceCollection.AddSingleton<RemoteInterfaceService>();
			serviceCollection.AddSingleton<ClientBootstrapperManaged, RemoteInterfaceService>(sp => sp.GetRequiredService<RemoteInterfaceService>());

			// REST
			serviceCollection.Configure<RestClientOptions>((Action<RestClientOptions>)null);
			// Callers ask for IRestClient and receive the RestClient singleton.
			serviceCollection.AddSingleton<IRestClient, RestClient>();

			// Feeds
			serviceCollection.AddSingleton<FeedServiceClient.FeedService>();

			// Service clients
			serviceCollection.AddSingleton<RipcordServiceClient.RipcordService>();
			serviceCollection.AddSingleton<GamePlayerInfoServiceClient.GamePlayerInfoService>();
			serviceCollection.AddSingleton<PlayerInfoServiceClient.PlayerInfoService>();
			serviceCollection.AddSingleton<PropertyCacheServiceClient.PropertyCacheService>();
			serviceCollection.AddSingleton<QuestServiceClient.QuestService>();
			serviceCollection.AddSingleton<MapServiceClient.MapService>();
			// The interface resolves to the same MapService instance registered just above.
			serviceCollection.AddSingleton<MapServiceClient.IMapService>(sp => sp.GetRequiredService<MapServiceClient.MapService>());
			// This single MarchService registration covers both march rows of the table, ServiceId
			// and MarchValidationServiceId.
			serviceCollection.AddSingleton<MarchServiceClient.MarchService>();
			serviceCollection.AddSingleton<MarchServiceClient.IMarchService>(sp => sp.GetRequiredService<MarchServiceClient.MarchService>());
			serviceCollection.AddSingleton<ScoutingServiceClient.ScoutingService>();
			serviceCollection.AddSingleton<HealingServiceClient.HealingService>();
			serviceCollection.AddSingleton<StaminaServiceClient.StaminaService>();
			serviceCollection.AddSingleton<AllegianceServiceClient.AllegianceService>();
			serviceCollection.AddSingleton<OfferServiceClient.OfferService>();
			serviceCollection.AddSingleton<ChatServiceClient.ChatService>();
			serviceCollection.AddSingleton<ItemServiceClient.ItemService>();
			serviceCollection.AddSingleton<TroopServiceClient.TroopService>();
			serviceCollection.AddSingleton<BuildingServiceClient.BuildingService>();
			serviceCollection.AddSingleton<BoostServiceClient.BoostService>();
			serviceCollection.AddSingleton<CraftingServiceClient.CraftingService>();
			serviceCollection.AddSingleton<ResearchServiceClient.ResearchService>();
			serviceCollection.AddSingleton<HarvestServiceClient.HarvestService>();
			serviceCollection.AddSingleton<RallyServiceClient.RallyService>();
			serviceCollection.AddSingleton<SeatOfPowerServiceClient.SeatOfPowerService>();
			serviceCollection.AddSingleton<TeleportServiceClient.TeleportService>();
			serviceCollection.AddSingleton<DailyRewardServiceClient.DailyRewardsService>();
			serviceCollection.AddSingleton<ReferralServiceClient.ReferralService>();
			serviceCollection.AddSingleton<ActivitySchedulerServiceClient.ActivitySchedulerService>();
			serviceCollection.AddSingleton<InGameStoreServiceClient.InGameStoreService>();
			serviceCollection.AddSingleton<PushNotificationServiceClient.PushNotificationService>();
			serviceCollection.AddSingleton<CombatServiceClient.CombatService>();
			// The same factory pattern as IMapService and IMarchService: ICombatService hands out
			// the CombatService singleton.
			serviceCollection.AddSingleton<CombatServiceClient.ICombatService>(sp => sp.GetRequiredService<CombatServiceClient.CombatService>());

			// Logs, log upload, support tickets
			serviceCollection.AddMgpLogsService();
			// Only log upload takes a configure callback among these last three registrations.
			serviceCollection.AddMgpLogUploadService(ConfigureLogUpload);
			serviceCollection.AddMgpSupportTicketService();

			// Returns the same collection so calls can be chained.
			return serviceCollection;
		}
	}
}
