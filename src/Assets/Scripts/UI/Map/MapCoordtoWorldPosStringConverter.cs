/*
 * Formats a MapCoord for one-way display as the localized X label followed by x rounded to a whole
 * number, then the localized Y label followed by y. Any other value becomes an empty string, and
 * ConvertBack throws.
 */
using System;
using System.Globalization;
using Turbine.Bindings;
using GameShared.Map;
using GameClient;

namespace Assets.Scripts.UI.Map
{
    public class MapCoordtoWorldPosStringConverter : IValueConverter
    {
        public MapCoordtoWorldPosStringConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is MapCoord)
            {
                // Example: x = 12.6 and y = 3.2 give the X label, "13", a space, the Y label, then
                // "3", because the "0" format rounds to the nearest integer.
                return string.Format("{0}{1} {2}{3}",
                    LocalizationService.Current.Get("X_COORDINATE"), 
                    ((MapCoord)value).x.ToString("0"), 
                    LocalizationService.Current.Get("Y_COORDINATE"), 
                    ((MapCoord)value).y.ToString("0"));
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
