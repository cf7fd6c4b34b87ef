/*
 * Option callbacks used when registering services: JSON settings, web socket log level, account
 * and log-upload options, plus the item-type test.
 */
using System;
using GameShared;
using Newtonsoft.Json;
using Turbine.DependencyInjection;
using Turbine.Mgp.Accounts;
using Turbine.Mgp.LogUpload;
using Turbine.Net.WebSockets;

namespace GameClient
{
	public static partial class IServiceCollectionExtensions
	{
		private static void ConfigureJsonSerializerSettings(JsonSerializerSettings config)
		{
			config.DateTimeZoneHandling = DateTimeZoneHandling.Utc;
			config.DateFormatHandling = DateFormatHandling.IsoDateFormat;
			config.NullValueHandling = NullValueHandling.Ignore;
			// Ignoring default values means fields holding 0, false or null are left out of the
			// JSON.
			config.DefaultValueHandling = DefaultValueHandling.Ignore;
			config.Converters.Add(new ToStringConverter<long>());
			config.Converters.Add(new DateTimeConverter());
		}

		private static JsonSerializer CreateJsonSerializer(IServiceProvider sp)
		{
			JsonSerializerSettings settings = Turbine.ServiceProviderExtensions.GetRequiredService<JsonSerializerSettings>(sp);
			return JsonSerializer.Create(settings);
		}

		private static void ConfigureWebSocket(WebSocketOptions options)
		{
			options.LogLevel = Turbine.Logging.LogLevel.Warning;
		}

		private static void ConfigureAccountService(AccountServiceOptions options)
		{
			// Account retries and log-upload retries both use RetryThrottleFactory for their retry
			// delays.
			options.RetryThrottleFactory = RetryThrottleFactory;
			ConfigureKeynameAndFriendCode(options);
		}

		private static void ConfigureLogUpload(LogUploadServiceOptions options)
		{
			options.RetryThrottleFactory = RetryThrottleFactory;
			options.DeviceHash = UnityEngine.SystemInfo.deviceUniqueIdentifier;
			options.ClientVersion = AppInfo.Version.FullVersionString;
		}

		private static void ConfigureRemoteInterfaceService(RemoteInterfaceServiceOptions options)
		{
		}

		private static bool IsItemType(Type type)
		{
			// Same test that AddItemTypes applies inline.
			return Turbine.TypeExtensions.IsAssignableTo<ItemType>(type) && !type.IsAbstract && type != typeof(ItemType);
		}
	}
}
