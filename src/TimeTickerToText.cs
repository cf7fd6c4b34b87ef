/*
 * Writes a countdown into the Text component on the same GameObject. It counts either toward an
 * absolute DateTimeToTick or down a relative TimeSpanToTick measured from Awake. OnEnable renders
 * once at once and then starts a coroutine that re-renders after every one-second wait. Prefix and
 * Postfix are localized when assigned and wrapped around the formatted time.
 */
using System;
using System.Collections;
using GameClient;
using GameShared;
using Turbine;
using Turbine.Logging;
using Turbine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Utils;

//Assigned on a GO, given the DateTime it will tick down each secound based on calculation.
[RequireComponent(typeof(Text))]
public class TimeTickerToText : NotificationMonoBehaviour
{
    const float ticksPerSec = 1;
    Text textComponent;
    Turbine.Logging.ILogger Log;

    [SerializeField]
    bool ClampToZero;

    /// <summary>
    /// Set in Awake. TimeSpanToTick counts down from this moment, not from when the span is
    /// assigned.
    /// </summary>
    DateTime triggeredTime;

    DateTime dateTimeToTick;

    public DateTime DateTimeToTick
    {
        get { return dateTimeToTick; }
        set { SetProperty(ref dateTimeToTick, value); }
    }


    TimeSpan timeSpanToTick;
    public TimeSpan TimeSpanToTick
    {
        get { return timeSpanToTick; }
        set { SetProperty(ref timeSpanToTick, value); }
    }

    /// <summary>
    /// A non-empty value is treated as a localization key and stored as its translated text. Null
    /// or empty is stored as the empty string.
    /// </summary>
    string prefix;
    public string Prefix
    {
        get { return prefix; }
        set
        {
            if (string.IsNullOrEmpty(value))
            {
                SetProperty(ref prefix, string.Empty);
            }
            else
            {
                SetProperty(ref prefix, LocalizationService.Current.Get(value));
            }
        }
    }

    string postfix;
    public string Postfix
    {
        get { return postfix; }
        set
        {
            if (string.IsNullOrEmpty(value))
            {
                SetProperty(ref postfix, string.Empty);
            }
            else
            {
                SetProperty(ref postfix, LocalizationService.Current.Get(value));
            }
        }
    }


    void Awake()
    {
        textComponent = GetComponent<Text>();
        Log = LogManager.GetLogger<TimeTickerToText>();
        triggeredTime = DateTimeService.Current.UtcNow;
    }

    void OnEnable()
    {
        Tick();
        StartCoroutine(UpdateTime());
    }

    /// <summary>
    /// If both timers are set, an error is logged and the text is left as it was. In DateTime mode
    /// the remaining time is the target minus now. In TimeSpan mode it is the span minus the time
    /// elapsed since Awake: a 5-minute span with 90 seconds elapsed shows 3:30. When ClampToZero is
    /// off, a negative span is formatted as it is.
    /// </summary>
    void Tick()
    {
        if (DateTimeToTick.Ticks > 0 && TimeSpanToTick.Ticks > 0)
        {
            Log.Error("You have two timers set, both a DateTime and a TimeSpan are set, ignoring...");
            return;
        }

        TimeSpan ts;
        if (DateTimeToTick.Ticks > 0)
        {
            ts = DateTimeToTick.Subtract(DateTimeService.Current.UtcNow);
        }
        else
        {
            ts = TimeSpanToTick.Subtract(DateTimeService.Current.UtcNow - triggeredTime);
        }

        if (ClampToZero && ts.Ticks <= 0)
        {
            ts = TimeSpan.Zero;
        }

        var time = TimeUtils.GetTimeString(ts, true);
        if (string.IsNullOrEmpty(Prefix) && string.IsNullOrEmpty(Postfix))
        {
            textComponent.text = time;
        }
        else
        {
            textComponent.text = string.Format("{0}{1}{2}", Prefix, time, Postfix);
        }
    }

    IEnumerator UpdateTime()
    {
        while (true)
        {
            // The wait is one second per loop, so the text refreshes about once a second.
            yield return new WaitForSeconds(ticksPerSec);
            Tick();
        }
    }
}
