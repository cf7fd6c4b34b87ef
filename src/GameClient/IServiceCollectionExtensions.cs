/*
 * Service-registration helpers for the game client: analytics wiring, item types, map and account
 * services, and the settings used to configure them. AddAnalytics builds one manager up front so
 * configure callbacks can attach SendingEvent handlers, and the manager collects every
 * IAnalyticsEventTarget registered by the target helpers when it is first resolved. The private
 * helpers choose the account key name from PlayerPrefs and build retry delays with random jitter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameClient;
using Newtonsoft.Json;
using Turbine;
using Turbine.Client;
using Turbine.DependencyInjection;
using Turbine.Game;
using Turbine.Logging;
using Turbine.Mgp.Accounts;
using Turbine.Mgp.LogUpload;
using Turbine.Net.WebSockets;
using Turbine.Threading.Deferrable;
using UnityEngine;
using Guard = Turbine.Guard;

namespace GameClient
{
	public static partial class IServiceCollectionExtensions
	{
		public static IServiceCollection AddAnalytics(this IServiceCollection serviceCollection, Action<AnalyticsManagerOptionsProxy> configure = null)
		{
			Guard.Argument.IsNotNull(serviceCollection, "serviceCollection");
			AnalyticsManager analyticsManager = new AnalyticsManager();
			// The proxy is applied before registration, so handlers are attached before any event
			// can be sent.
			if (configure != null)
			{
				AnalyticsManagerOptionsProxy optionsProxy = new AnalyticsManagerOptionsProxy(analyticsManager);
				configure(optionsProxy);
			}
			// Targets are read from the provider only when the manager is resolved, so targets
			// registered after this call are still picked up.
			serviceCollection.AddSingleton(delegate(IServiceProvider sp)
			{
				IEnumerable<IAnalyticsEventTarget> services = ServiceProviderExtensions.GetServices<IAnalyticsEventTarget>(sp);
				foreach (IAnalyticsEventTarget item in services)
				{
					analyticsManager.Targets.Add(item);
				}
				return analyticsManager;
			});
			return serviceCollection;
		}

		public static IServiceCollection AddAnalyticsEventTarget<T>(this IServiceCollection serviceCollection) where T : class, IAnalyticsEventTarget
		{
			Guard.Argument.IsNotNull(serviceCollection, "serviceCollection");
			serviceCollection.AddSingleton<IAnalyticsEventTarget, T>();
			return serviceCollection;
		}

		public static IServiceCollection AddLoggingAnalyticsEventTarget(this IServiceCollection serviceCollection, string loggerName = "Analytics")
		{
			Guard.Argument.IsNotNull(serviceCollection, "serviceCollection");
			return serviceCollection.Configure(delegate(LoggerAnalyticsEventTargetOptions options)
			{
				options.LoggerName = loggerName;
			}).AddSingleton<IAnalyticsEventTarget, LoggerAnalyticsEventTarget>();
		}

		public static IServiceCollection AddEditorLoggingAnalyticsPlugin(this IServiceCollection serviceCollection, string loggerName = "Analytics")
		{
			Guard.Argument.IsNotNull(serviceCollection, "serviceCollection");
			// Outside the Unity editor this registers nothing, so player builds get no logging
			// target from it.
			if (Application.isEditor)
			{
				serviceCollection.Configure(delegate(LoggerAnalyticsEventTargetOptions options)
				{
					options.LoggerName = loggerName;
				});
				serviceCollection.AddSingleton<IAnalyticsEventTarget, LoggerAnalyticsEventTarget>();
			}
			return serviceCollection;
		}

		public static IServiceCollection AddClientBootstrapperDependentService<T>(this IServiceCollection serviceCollection) where T : ClientBootstrapperManaged
		{
			Guard.Argument.IsNotNull(serviceCollection, "serviceCollection");
			serviceCollection.AddSingleton<ClientBootstrapperManaged, T>();
			return serviceCollection;
		}

		public static IServiceCollection AddInitializedService<T>(this IServiceCollection serviceCollection) where T : class, IInitializeService
		{
			Guard.Argument.IsNotNull(serviceCollection, "serviceCollection");
			// Besides the singleton, an InitializeServiceType marker naming T is registered.
			return serviceCollection.AddSingleton<T>().AddSingleton(new InitializeServiceType(typeof(T)));
		}

		public static IServiceCollection AddLoginDataProvider(this IServiceCollection serviceCollection)
		{
			Guard.Argument.IsNotNull(serviceCollection, "serviceCollection");
			return serviceCollection.AddSingleton<IAccountDataProcessor, LoginDataProvider>();
		}

		public static IServiceCollection AddMapSearchCache(this IServiceCollection serviceCollection)
		{
			Guard.Argument.IsNotNull(serviceCollection, "serviceCollection");
			serviceCollection.AddInitializedService<MapSearchCache>();
			// MapSearchCache is also exposed as IResyncable.
			serviceCollection.AddProxy<IResyncable, MapSearchCache>();
			return serviceCollection;
		}

		public static IServiceCollection AddMapPresentationService(this IServiceCollection serviceCollection)
		{
			Guard.Argument.IsNotNull(serviceCollection, "serviceCollection");
			serviceCollection.AddValueOwner<MapPresenter>();
			return serviceCollection;
		}

		public static IServiceCollection AddMapEditorService(this IServiceCollection serviceCollection)
		{
			Guard.Argument.IsNotNull(serviceCollection, "serviceCollection");
			serviceCollection.AddValueOwner<MapEditor>();
			return serviceCollection;
		}

		public static IServiceCollection AddCreateMarchUtils(this IServiceCollection serviceCollection)
		{
			Guard.Argument.IsNotNull(serviceCollection, "serviceCollection");
			serviceCollection.AddSingleton<CreateMarchUtils>();
			return serviceCollection;
		}

		/// <summary>
		/// Chooses the account key name from PlayerPrefs in priority order: the name saved under
		/// the current profile, then a pending friend code, then a stored KeyNameToUse, then the
		/// "GoTConquest" default. A profile pointer whose own key is missing falls through to the
		/// later checks.
		/// </summary>
		private static void ConfigureKeynameAndFriendCode(AccountServiceOptions options)
		{
			if (PlayerPrefs.HasKey("profile"))
			{
				string profile = PlayerPrefs.GetString("profile");
				if (PlayerPrefs.HasKey(profile))
				{
					options.KeyName = PlayerPrefs.GetString(profile);
					return;
				}
			}
			// A pending friend code is consumed: its pref is deleted and its use count grows, so
			// each use gets a new key name. For code "ABC" with count 2 stored, the name is
			// "FriendCodeKeyNameABC2" and the count becomes 3; an absent count reads as 0.
			if (PlayerPrefs.HasKey("FriendCodPref"))
			{
				options.FriendCode = PlayerPrefs.GetString("FriendCodPref");
				int useCount = PlayerPrefs.GetInt(options.FriendCode);
				PlayerPrefs.SetInt(options.FriendCode, useCount + 1);
				PlayerPrefs.DeleteKey("FriendCodPref");
				options.KeyName = string.Format("{0}{1}{2}", "FriendCodeKeyName", options.FriendCode, useCount);
				PlayerPrefs.SetString("TemporaryKeyName", options.KeyName);
			}
			else if (PlayerPrefs.HasKey("KeyNameToUse"))
			{
				string storedKeyName = PlayerPrefs.GetString("KeyNameToUse");
				// A stored empty string falls back to the default name.
				options.KeyName = (string.IsNullOrEmpty(storedKeyName) ? "GoTConquest" : storedKeyName);
			}
			else
			{
				options.KeyName = "GoTConquest";
				// The default is saved so later launches take the KeyNameToUse branch.
				PlayerPrefs.SetString("KeyNameToUse", options.KeyName);
			}
		}

		private static Func<int, IPromise> RetryThrottleFactory()
		{
			// The random source comes from the current provider when there is one, else a new
			// SystemRandom, and is fixed for this factory's lifetime.
			IRandom random = ((ServiceProvider.Current != null) ? ServiceProviderExtensions.GetService<IRandom>(ServiceProvider.Current) : null) ?? new SystemRandom();
			// The delay doubles per attempt from 0.25 seconds, caps at 15, and is scaled by a
			// random fraction. Attempt 3 gives up to 0.25 × 8 = 2 seconds; attempt 6 would be 16,
			// so it is capped to 15.
			return (int attempt) => UnityDeferred.Wait(TimeSpan.FromSeconds(Math.Min(15.0, 0.25 * Math.Pow(2.0, (double)attempt)) * random.NextDouble()));
		}

		public static IServiceCollection AddItemTypes(this IServiceCollection serviceCollection)
		{
			Guard.Argument.IsNotNull(serviceCollection, "serviceCollection");
			Type[] types = typeof(IServiceCollectionExtensions).Assembly.GetTypes();
			// Takes concrete subclasses of ItemType from this assembly, leaving out ItemType
			// itself.
			IEnumerable<Type> enumerable = types.Where((Type type) => TypeExtensions.IsAssignableTo<GameShared.ItemType>(type) && !type.IsAbstract && type != typeof(GameShared.ItemType));
			foreach (Type item in enumerable)
			{
				// Each type gets one instance made through its parameterless constructor and
				// shared by all three registrations.
				object instance = Activator.CreateInstance(item);
				serviceCollection.AddSingleton(item, instance);
				// Only the direct base is added: for C : B : A : ItemType the instance is
				// registered as C, B and ItemType, but not A.
				if (item.BaseType != typeof(GameShared.ItemType))
				{
					serviceCollection.AddSingleton(item.BaseType, instance);
				}
				serviceCollection.AddSingleton(typeof(GameShared.ItemType), instance);
			}
			return serviceCollection;
		}
	}
}
