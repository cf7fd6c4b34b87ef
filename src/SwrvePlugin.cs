/*
 * Sends analytics events to Swrve and exposes a few Swrve user queries to the rest of the game.
 * The SwrvePlugin constructor adds one SwrveComponent to the shared MonoBehaviour host, configures
 * it before calling Init, and attaches its own push and in-app message listeners. Disposing
 * destroys that component. SwrveUtils finds the registered plugin among the AnalyticsManager's
 * targets and returns fallback values when there is none.
 */
using SwrveUnity;
using SwrveUnity.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using Turbine;
using UnityEngine.Purchasing;
using UnityEngine;

public class SwrveNotification : GameClient.AnalyticsNotification
{
	public SwrveNotification (GameClient.IAnalyticsNotificationSource source) : base (source)
	{
	}
    /// <summary>
    /// Reads and writes the base Title, so both views of the notification share one value.
    /// </summary>
    public string Title
    {
        get
        {
            return base.Title;
        }
        set
        {
            base.Title = value;
        }
    }
    public string Message
    {
        get
        {
            return base.Message;
        }
        set
        {
            base.Message = value;
        }
    }
    public string Icon
    {
        get;
        set;
    }
    public string ButtonText
    {
        get;
        set;
    }
    public string ButtonAction
    {
        get;
        set;
    }
    public int Index
    {
        get;
        set;
    }
}

public class SwrvePlugin : DisposableObject, GameClient.IAnalyticsEventTarget, GameClient.IAnalyticsNotificationSource
{
    /// <summary>
    /// Orders notifications by descending Index. For x.Index 1 and y.Index 3, 3.CompareTo(1) is
    /// positive, so x sorts after y.
    /// </summary>
    class SwrveNotificationComparer : IComparer<SwrveNotification>
    {
        public static readonly SwrveNotificationComparer Instance = new SwrveNotificationComparer();

        public int Compare (SwrveNotification x, SwrveNotification y)
        {
            return y.Index.CompareTo(x.Index);
        }
    }
    private SwrveComponent SwrveComponent { get; set; }

    private const string Title = "title";
    private const string Message = "body";
    private const string Icon = "image";
    private const string ButtonText = "button_text";
    private const string ButtonAction = "button_action";

    private const string Entry = "entry";
    private const string NewsFeed = "newsfeed_config";

    public SwrvePlugin (int gameId, string apiKey, string gcmSenderID = null)
	{
        // Any SwrveComponent already in the scene fails the guard, so only one plugin can exist
        // until Dispose destroys the component.
        SwrveComponent swrve = UnityEngine.Object.FindObjectOfType<SwrveComponent>();
        Turbine.Guard.State.IsNull(swrve, "A Swrve component has already been created. Unable to create a new instance until the old one has been destroyed.");

        Guard.Argument.IsNotNullOrEmpty(apiKey, "apiKey");

        SwrveComponent = Turbine.Unity.MonoBehaviourHost.Instance.gameObject.AddComponent<SwrveComponent>();
		// Stop swrve from initializing on application start
		SwrveComponent.InitialiseOnStart = false;
		SwrveComponent.FlushEventsOnApplicationQuit = true;
		SwrveComponent.AppId = gameId;
		SwrveComponent.ApiKey = apiKey;
		// Only an iPhone player is set to the apple store; every other platform, including the
		// editor, is set to google.
		if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
		{
		    SwrveComponent.Config.AppStore = "apple";
		} else
        {
            SwrveComponent.Config.AppStore = "google";
        }

		SwrveComponent.Config.PushNotificationEnabled = true;

		// The list is cleared first so that EnterInterstitial is the only configured push event.
		SwrveComponent.Config.PushNotificationEvents.Clear ();
		SwrveComponent.Config.PushNotificationEvents.Add ("EnterInterstitial");

        // Init runs after all Config settings; with InitialiseOnStart false, this call is the only
        // initialisation.
        SwrveComponent.Init(gameId, apiKey);

        SwrveComponent.SDK.PushNotificationListener = new CustomPushNotificationListener ();
        SwrveComponent.SDK.GlobalMessageListener = new CustomInAppNotificationListener ();
    }

    protected override void OnDisposed()
    {
        UnityEngine.GameObject.Destroy(SwrveComponent);

        base.OnDisposed();
    }

    #region IAnalyticsEventTarget Implementation

    /// <summary>
    /// Sends only the event name, with no payload, and ignores a null event.
    /// </summary>
    public void SendEvent(GameClient.IAnalyticEvent @event)
    {
        if (@event == null)
        {
            return;
        }
        SwrveComponent.SDK.NamedEvent(@event.EventName, null);
    }

    #endregion

    #region IAnalyticsNotificationSource Implementation

    public bool IsNotificationEnabled
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Returns null rather than a list, so callers must check for null before iterating.
    /// </summary>
    public System.Collections.Generic.IList<GameClient.AnalyticsNotification> GetNotifications()
    {
        return null;
    }

    #endregion

    public void GetUserResources_Direct(Action<Dictionary<string, Dictionary<string, string>>, string> onResult, Action<Exception> onError)
    {
		SwrveComponent.SDK.GetUserResources (onResult, onError);
    }

	public void UserUpdate(Dictionary<string, string> attributes)
	{
		SwrveComponent.SDK.UserUpdate (attributes);
	}

	public void PushNotificationPermission()
	{
		SwrveComponent.SDK.NamedEvent ("Swrve.push_notification_permission", null);
	}

	public string GetUserId()
	{
		return SwrveComponent.SDK.UserId;
	}

	public string GetJoined()
	{
		return Convert.ToString(SwrveComponent.SDK.GetInstallTimeEpoch());
	}

	private class CustomPushNotificationListener : ISwrvePushNotificationListener
	{
		public void OnNotificationReceived (Dictionary<string, object> notificationJson)
		{
		}

		public void OnOpenedFromPushNotification (Dictionary<string, object> notificationJson)
		{
		}
	}

	private class CustomInAppNotificationListener : ISwrveMessageListener
	{
		public void OnShow (SwrveMessageFormat format)
		{
		}

		public void OnShowing (SwrveMessageFormat format)
		{
		}

		public void OnDismiss (SwrveMessageFormat format)
		{
		}
	}

    /// <summary>
    /// Records a quantity of 1. It uses the store-specific product id when that is not null and the
    /// generic id otherwise, and converts the decimal localized price to double alongside the
    /// product's ISO currency code.
    /// </summary>
    public void Iap(Product productInfo)
    {
        SwrveComponent.SDK.Iap(1, productInfo.definition.storeSpecificId != null ? productInfo.definition.storeSpecificId : productInfo.definition.id, Convert.ToDouble(productInfo.metadata.localizedPrice), productInfo.metadata.isoCurrencyCode);
    }
}

public static class SwrveUtils
{
	/// <summary>
	/// Can be null
	/// </summary>
	public static SwrvePlugin SwrvePlugin
	{
		// Resolved on every access. Returns null when no AnalyticsManager service is registered or
		// when no target is a SwrvePlugin; with several, the first in Targets order is returned.
		get
		{
            GameClient.AnalyticsManager analytics = Turbine.ServiceProvider.Current.GetService<GameClient.AnalyticsManager>();

			if (analytics == null)
			{
				return null;
			}

            return analytics.Targets.OfType<SwrvePlugin>().FirstOrDefault();
		}
	}

	public static void SendUserProperties()
	{
		SwrvePlugin swrveManager = SwrvePlugin;

		if (swrveManager == null)
		{
			return;
		}
	}

	/// <summary>
	/// Falls back to an empty string when no plugin is registered, while GetJoined falls back to
	/// "0".
	/// </summary>
	public static string GetUserId()
	{
		SwrvePlugin swrveManager = SwrvePlugin;
		return swrveManager != null ? swrveManager.GetUserId() : string.Empty;
	}

	public static string GetJoined()
	{
		SwrvePlugin swrveManager = SwrvePlugin;
		return swrveManager != null ? swrveManager.GetJoined() : "0";
	}
}
