/*
 * Forwards game analytics events and revenue to the Adjust SDK. The constructor adds one Adjust
 * component to the shared MonoBehaviour host, configures the SDK, starts it manually, and attaches
 * the Google ad id and the player's id as session callback parameters. SendEvent looks each
 * event's name up in the AdjustAnalyticsTable static data. It checks that entry's field conditions
 * against the event's Avro record schema through IsEventConditionsMet and tracks the first
 * matching entry by its token. In the Sandbox environment, success and failure callbacks write the
 * SDK's responses to the debug log.
 */
using com.adjust.sdk;
using Turbine;
using System;
using System.Collections.Generic;
using Avro;
using GameShared;
using Turbine.Logging;
using GameClient;

public class AdjustPlugin : DisposableObject, IAnalyticsEventTarget {

    #region Events
    private const string REVENUE_EVENT_KEY_ANDROID = "<adjust-revenue-event-token-android>";
    private const string REVENUE_EVENT_KEY_IOS = "<adjust-revenue-event-token-ios>";

    private ILogger Log;

    #endregion // Events

    #region Properties
    /// <summary>
    /// The Unity component added in the constructor; OnDisposed destroys it, which is what lets a
    /// later AdjustPlugin pass the existence guard.
    /// </summary>
    private Adjust AdjustComponent { get; set; }
    private AdjustConfig config { get; set; }

    private AdjustAnalyticsTable AdjustTable { get; set; }

    #endregion //Properties

    public AdjustPlugin(string app_token, AdjustEnvironment environment, AdjustLogLevel log_level, bool event_buffering)
    {
        Log = LogManager.GetLogger<AdjustPlugin> ();

        // Searches the scene for any Adjust component, not only ones made here, so a second plugin
        // fails the guard until the first has been disposed.
        Adjust adjust = UnityEngine.Object.FindObjectOfType<Adjust>();
        Guard.State.IsNull(adjust, "An Adjust component has already been created. Unable to create a new instance until the old one has been destroyed.");

        AdjustComponent = Turbine.Unity.MonoBehaviourHost.Instance.gameObject.AddComponent<Adjust>();

        // With startManually set, the component does not start the SDK by itself; the explicit
        // Adjust.start(config) call below does.
        AdjustComponent.startManually = true;
        AdjustComponent.appToken = app_token;
        AdjustComponent.environment = environment;
        AdjustComponent.logLevel = log_level;
        AdjustComponent.eventBuffering = event_buffering;
		AdjustComponent.startManually = true;

		config = new AdjustConfig (app_token, environment);
		config.setLogLevel (log_level);
		config.eventBufferingEnabled = event_buffering;

        // Success and failure delegates are registered only for Sandbox, so Production builds log
        // no per-event responses.
        if(AdjustComponent.environment == AdjustEnvironment.Sandbox){
            //Sandbox
            config.setEventFailureDelegate(EventFailureCallback, "Adjust");
            config.setEventSuccessDelegate(EventSuccessCallback, "Adjust");
        }

        //Subscribe to Player Updates
        ServiceProvider.Current.GetRequiredService<PlayerModel>().MyPlayerUpdated += PlayerModel_MyPlayerUpdated;

        config.setDelayStart (3);
        Adjust.start(config);

        // The id is delivered to a callback, where it becomes the gps_adid session parameter
        // attached to later sessions and events.
        Adjust.getGoogleAdId((string id) =>
            {
                Adjust.addSessionCallbackParameter("gps_adid", id);
            });

    }

    /// <summary>
    /// Runs on each MyPlayerUpdated notification and acts only while the SDK is enabled; an empty
    /// PlayerId (Guid.Empty) is sent as null rather than as its string form.
    /// </summary>
    private void PlayerModel_MyPlayerUpdated (PlayerInfo player)
    {
        if (Adjust.isEnabled())
        {
            Adjust.addSessionCallbackParameter("local_userid", player.PlayerId != Guid.Empty ? player.PlayerId.ToString() : null);
        }
    }

    protected override void OnDisposed()
    {
        UnityEngine.GameObject.Destroy(AdjustComponent);

        base.OnDisposed();
    }

    #region IAnalyticsManager implementation

    /// <summary>
    /// A null event, a name missing from the table or an empty mapping list sends nothing.
    /// </summary>
    public void SendEvent(IAnalyticEvent @event)
    {
        if (@event == null) 
		{
			return;
		}
        if(AdjustTable == null)
        {
            AdjustTable = StaticDataProvider.Get<AdjustAnalyticsTable>();
        }

        //Get event mapping
        List<AdjustAnalyticObject> data = AdjustTable.GetKey(@event.EventName);
        if (data == null || data.Count == 0)
        {
            //Analytics event not found in Adjust table. Ignore sending message
            Log.Trace("ignoring {0}, event not found in AdjustAnalyticsTable", @event.EventName);
            return;
        }
        //Loop through events. incase the event has been copied to another event?
        foreach (AdjustAnalyticObject item in data)
        {
            try
            {
                // A disabled entry returns from the whole method, so later entries are not checked
                // even if they are enabled.
                if (item.Enabled == false)
                {
                    Log.Trace("ignoring {0}, event not enabled in AdjustAnalyticsTable", @event.EventName);
                    //Table disabled this Adjust event. Exit out
                    return;
                }
                if (IsEventConditionsMet(item, @event))
                {

                    string value = string.Empty;
                    // The tracking token comes from the entry's AndroidKey field.
                    value = item.AndroidKey;

                    AdjustEvent adjustEvent = new AdjustEvent( value );

                    Adjust.trackEvent( adjustEvent );
                    Log.Trace("tracking event {0}, using platform key {1}", @event.EventName, value);
                    return;
                }
                else
                {
                    //Event conditions not met. Terminate event
                    Log.Trace("ignoring {0}, event conditions not satisfied (as defined in AdjustAnalyticsTable)", @event.EventName);
                }
            }
            catch (Exception ex)
            {
                this.Log.Error("Failed to check Adjust Event [{0}]\n {1}", @event.EventName, ex);
            }
        }
    }

    /// <summary>
    /// Both checks must pass. An empty currency code, or an amount of 0 or less such as -1.99, is
    /// logged as an error and nothing is tracked.
    /// </summary>
    public void TrackRevenue(double amount, string isoCode)
    {
        if (string.IsNullOrEmpty(isoCode)) {
			Log.Error ("Adjust is try to track revenue but no token is given! We need a iso code (ex: EUD, USD, etc).");
			return;
		}
        if (amount <= 0)
        {
            Log.Error("Adjust is try to track revenue but the amount is zero!");
            return;
        }

        string value = string.Empty;
        value = REVENUE_EVENT_KEY_ANDROID;

        AdjustEvent adjustRevenueEvent = new AdjustEvent(value);
        adjustRevenueEvent.setRevenue(amount, isoCode);
        Adjust.trackEvent(adjustRevenueEvent);
        Log.Trace("Sending revenue event with amount [{0}] isoCode [{1}] and platform key {2}", amount, isoCode, value);
    }
    #endregion

    /// <summary>
    /// Returns true only if every condition matches; an empty condition set matches any event. Each
    /// condition key names a field in the event's record schema, and the condition value is
    /// compared with that field's value as a string.
    /// </summary>
    private bool IsEventConditionsMet(AdjustAnalyticObject adjustEventData, IAnalyticEvent @event)
    {
        if (adjustEventData.EventConditions.Count == 0)
        {
            //No conditions to meet, return true
            return true;
        }

        var eventJsonObject = @event.Schema as RecordSchema;
        //Loop through the condition types (ie. no ads, isFirstOpen)
        foreach (KeyValuePair<string, string> enabledCondition in adjustEventData.EventConditions)
        {
            //Check if the condition is on the event (maps to a Json Schema (ie. no_ads -> isFirstLaunch)

            Field f = null;
            // A condition naming a field the schema lacks fails the whole check rather than being
            // skipped.
            if (eventJsonObject.TryGetField (enabledCondition.Key, out f) == false)
            {
                Log.Error("Couldn't find the optional condition type: {0}. Not sending event!", enabledCondition.Key);
                return false;
            }

            // The value is read by the field's position, which comes from the schema lookup above.
            object value = @event.Get (f.Pos);
            if (value == null)
            {
                Log.Error("Failed to find field {0} in event {1}. Not sending event!", enabledCondition.Key, @event.EventName);
                return false;
            }
            //Check the values
            var jsonValue = value.ToString ();

            if (string.IsNullOrEmpty(jsonValue))
            {
                Log.Error("Couldn't get the optional value: {0}. Not sending event!", enabledCondition.Key);
                return false;
            }
            // The comparison is exact and case-sensitive on ToString output. A bool field holding
            // true gives "True", so a table value "True" matches and "true" does not.
            if (jsonValue != enabledCondition.Value)
            {
                Log.Trace ("Condition [{0}:{1}] failed for event {2}", enabledCondition.Key, enabledCondition.Value, @event.EventName);
                return false;
            }
        }
        Log.Trace("All optional conditions met for: {0}", @event.EventName);
        return true;
    }

    private void OnResponse(ResponseData response_data)
    {
        if (response_data.success != null && response_data.success.Value)
        {
            Log.Debug("{0}, {1}, {2}, {3}, {4}, {5}",
                response_data.activityKindString,
                response_data.adgroup,
                response_data.campaign,
                response_data.creative,
                response_data.trackerName,
                response_data.trackerToken);
        }
        else
        {   
            Log.Error("Error tracking data: {0}", response_data.error);
        }
    }

    /// <summary>
    /// Builds one multi-line debug message containing only the fields that are not null.
    /// </summary>
    public void EventSuccessCallback(AdjustEventSuccess eventSuccessData)
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append("Event tracked successfully!");

        if (eventSuccessData.Message != null)
        {
            builder.AppendFormat("\nMessage: {0}", eventSuccessData.Message);
        }
        if (eventSuccessData.Timestamp != null)
        {
            builder.AppendFormat("\nTimestamp: {0}", eventSuccessData.Timestamp);
        }
        if (eventSuccessData.Adid != null)
        {
            builder.AppendFormat("\nAdid: {0}", eventSuccessData.Adid);
        }
        if (eventSuccessData.EventToken != null)
        {
            builder.AppendFormat("\nEventToken: {0}", eventSuccessData.EventToken);
        }
        if (eventSuccessData.JsonResponse != null)
        {
            builder.AppendFormat("\nJsonResponse: {0}", eventSuccessData.GetJsonResponse());
        }

        Log.Debug(builder.ToString());
    }

    /// <summary>
    /// Failure counterpart of EventSuccessCallback; WillRetry is always written, and the other
    /// fields only when they are not null.
    /// </summary>
    public void EventFailureCallback(AdjustEventFailure eventFailureData)
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append("Event tracking failed!");

        if (eventFailureData.Message != null)
        {
            builder.AppendFormat("\nMessage: {0}", eventFailureData.Message);
        }
        if (eventFailureData.Timestamp != null)
        {
            builder.AppendFormat("\nTimestamp: {0}", eventFailureData.Timestamp);
        }
        if (eventFailureData.Adid != null)
        {
            builder.AppendFormat("\nAdid: {0}", eventFailureData.Adid);
        }
        if (eventFailureData.EventToken != null)
        {
            builder.AppendFormat("\nEventToken: {0}", eventFailureData.EventToken);
        }
        builder.AppendFormat("\nWillRetry: {0}", eventFailureData.WillRetry.ToString());
        if (eventFailureData.JsonResponse != null)
        {
            builder.AppendFormat("\nJsonResponse: {0}", eventFailureData.GetJsonResponse());
        }

        Log.Debug(builder.ToString());
    }
}
