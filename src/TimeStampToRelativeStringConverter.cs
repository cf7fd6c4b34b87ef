using System;
using System.Globalization;
using GameClient;
using GameShared;
using Turbine;
using Turbine.Bindings;

public class TimeStampToRelativeStringConverter : IValueConverter
{
    /// <summary>
    /// Converts a datetime to a timespan relative to now - only getting converted to the biggest unit going
    /// For instance:  If the difference is 3 hours and half an hour, the time span will state that it's 3 hours ago
    /// </summary>
    /// <param name="value">The datetime - if this isn't a datetime undefined will be returned</param>
    /// <param name="targetType">Not used</param>
    /// <param name="parameter">Not used</param>
    /// <param name="culture">Not used</param>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Anything that is not a DateTime gets a localized placeholder. The timestamp is compared
        // with UtcNow, so it is expected to be in UTC.
        if (!(value is DateTime))
        {
            return LocalizationService.Current.Get("RELATIVE_TIME_CONVERTER_UNDEFINED");
        }

        var timeStamp = (DateTime) value;
        var now = DateTimeService.Current.UtcNow;

        TimeSpan time = now - timeStamp;

        // such a simpleton method to convert a timestamp
        if (time.TotalDays >= 2)
        {
            return string.Format(LocalizationService.Current.Get("RELATIVE_TIME_CONVERTER_DAYS"), (int) time.TotalDays);
        }
        if (time.TotalHours >= 24 && time.TotalHours < 48)
        {
            return string.Format(LocalizationService.Current.Get("RELATIVE_TIME_CONVERTER_DAY"), (int) time.TotalDays);
        }
        if (time.TotalHours >= 2)
        {
            return string.Format(LocalizationService.Current.Get("RELATIVE_TIME_CONVERTER_HOURS"), (int) time.TotalHours);
        }
        if (time.TotalMinutes >= 60 && time.TotalMinutes < 120)
        {
            return string.Format(LocalizationService.Current.Get("RELATIVE_TIME_CONVERTER_HOUR"), (int) time.TotalHours);
        }
        // Strictly greater than 2, so exactly 2 minutes falls through to the one-minute text.
        if (time.TotalMinutes > 2)
        {
            return string.Format(LocalizationService.Current.Get("RELATIVE_TIME_CONVERTER_MINUTES"), (int) time.TotalMinutes);
        }
        if (time.TotalSeconds >= 60 && time.TotalSeconds < 120)
        {
            return string.Format(LocalizationService.Current.Get("RELATIVE_TIME_CONVERTER_MINUTE"), (int) time.TotalMinutes);
        }

        // Spans under 60 seconds, and future timestamps whose span is negative, are shown as now.
        return LocalizationService.Current.Get("RELATIVE_TIME_CONVERTER_NOW");
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
