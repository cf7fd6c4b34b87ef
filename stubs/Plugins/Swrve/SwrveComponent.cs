// Stands in for the Swrve SDK for Unity: the parts the game's tree lacks (SwrveComponent, SwrveSDK, SwrveConfig,
// SwrveUnity.ISwrvePushNotificationListener, SwrveUnity.Messaging: ISwrveMessageListener, SwrveMessageFormat).
// There is no Swrve server here: events are kept in memory and sent nowhere, no campaign or in-app message is ever
// shown, and the user resources (remote A/B values) are always empty.
using System;
using System.Collections.Generic;
using UnityEngine;
using SwrveUnity;
using SwrveUnity.Messaging;

namespace SwrveUnity
{
    public interface ISwrvePushNotificationListener
    {
        void OnNotificationReceived(Dictionary<string, object> notificationJson);
        void OnOpenedFromPushNotification(Dictionary<string, object> notificationJson);
    }
}

namespace SwrveUnity.Messaging
{
    /// <summary>A format (orientation/size) of an in-app message.</summary>
    public class SwrveMessageFormat
    {
        public string Name;
        public string Language;
    }

    public interface ISwrveMessageListener
    {
        void OnShow(SwrveMessageFormat format);
        void OnShowing(SwrveMessageFormat format);
        void OnDismiss(SwrveMessageFormat format);
    }
}

public class SwrveConfig
{
    public string AppStore = "google";
    public string UserId;
    public bool PushNotificationEnabled = false;
    public HashSet<string> PushNotificationEvents = new HashSet<string>() { "Swrve.session.start" };
}

public class SwrveSDK
{
    const string UserIdKey = "Swrve.userId";
    const string InstallTimeKey = "Swrve.installTimeEpoch";

    readonly List<KeyValuePair<string, Dictionary<string, string>>> m_Events = new List<KeyValuePair<string, Dictionary<string, string>>>();
    readonly Dictionary<string, string> m_UserAttributes = new Dictionary<string, string>();

    public ISwrvePushNotificationListener PushNotificationListener;
    public ISwrveMessageListener GlobalMessageListener;

    public int AppId { get; private set; }
    public string ApiKey { get; private set; }
    public string UserId { get; private set; }

    /// <summary>Starts the SDK: the user id and the install time are kept in PlayerPrefs from the first run on.</summary>
    public void Init(int appId, string apiKey, SwrveConfig config)
    {
        AppId = appId;
        ApiKey = apiKey;
        string userId = config != null && !string.IsNullOrEmpty(config.UserId) ? config.UserId : PlayerPrefs.GetString(UserIdKey, null);
        if (string.IsNullOrEmpty(userId))
        {
            userId = Guid.NewGuid().ToString();
        }
        PlayerPrefs.SetString(UserIdKey, userId);
        if (string.IsNullOrEmpty(PlayerPrefs.GetString(InstallTimeKey, null)))
        {
            PlayerPrefs.SetString(InstallTimeKey, DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString());
        }
        UserId = userId;
        NamedEvent("Swrve.session.start", null);
    }

    /// <summary>Seconds since the Unix epoch at which the SDK was first started on this device.</summary>
    public long GetInstallTimeEpoch()
    {
        long epoch;
        return long.TryParse(PlayerPrefs.GetString(InstallTimeKey, null), out epoch) ? epoch : 0L;
    }

    public bool NamedEvent(string name, Dictionary<string, string> payload = null)
    {
        if (string.IsNullOrEmpty(name))
        {
            return false;
        }
        m_Events.Add(new KeyValuePair<string, Dictionary<string, string>>(name, payload));
        return true;
    }

    public bool UserUpdate(Dictionary<string, string> attributes)
    {
        if (attributes == null)
        {
            return false;
        }
        foreach (KeyValuePair<string, string> attribute in attributes)
        {
            m_UserAttributes[attribute.Key] = attribute.Value;
        }
        return true;
    }

    public bool Iap(int quantity, string productId, double productPrice, string currency)
    {
        Dictionary<string, string> payload = new Dictionary<string, string>
        {
            { "quantity", quantity.ToString() },
            { "product_id", productId },
            { "cost", productPrice.ToString(System.Globalization.CultureInfo.InvariantCulture) },
            { "local_currency", currency },
        };
        return NamedEvent("Swrve.iap", payload);
    }

    /// <summary>No Swrve server to ask: the resources are empty (JSON "[]").</summary>
    public void GetUserResources(Action<Dictionary<string, Dictionary<string, string>>, string> onResult, Action<Exception> onError)
    {
        if (onResult != null)
        {
            onResult(new Dictionary<string, Dictionary<string, string>>(), "[]");
        }
    }
}

/// <summary>The Swrve component; with InitialiseOnStart off, it starts when Init is called.</summary>
public class SwrveComponent : MonoBehaviour
{
    public SwrveSDK SDK;
    public int AppId = 0;
    public string ApiKey = "your_api_key_here";
    public SwrveConfig Config;
    public bool InitialiseOnStart = true;
    public bool FlushEventsOnApplicationQuit = true;

    public SwrveComponent()
    {
        Config = new SwrveConfig();
        SDK = new SwrveSDK();
    }

    void Start()
    {
        if (InitialiseOnStart)
        {
            Init(AppId, ApiKey);
        }
    }

    public void Init(int appId, string apiKey)
    {
        AppId = appId;
        ApiKey = apiKey;
        SDK.Init(appId, apiKey, Config);
    }
}
