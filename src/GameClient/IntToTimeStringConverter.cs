using System;
using Assets.Scripts.Utils;
using Turbine.Bindings;

namespace GameClient
{
    /// <summary>
    /// Formats a whole number of seconds as time text, as TimeSpanToFormattedStringConverter does
    /// for a TimeSpan; values that are not an int format as empty text.
    /// </summary>
    public class IntToTimeStringConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
        {
            if (value is int)
            {
                return TimeUtils.GetTimeString(TimeSpan.FromSeconds((int)value));
            }

            return String.Empty;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
